/*
 * Reads a theme's combine groups from configuration, building a ReferenceGroupElement for each
 * entry and keying every group by its Id.
 */
using System.Configuration;
using Bravanex.Web.UI.Theming.Configuration;

namespace Bravanex.Web.Configuration.Collections
{
    public sealed class ReferenceGroupCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ReferenceGroupElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ReferenceGroupElement)element).Id;
        }
    }
}

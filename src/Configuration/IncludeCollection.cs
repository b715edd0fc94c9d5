/*
 * Holds include elements keyed by their Id attribute, so lookup and removal in the collection go
 * by id.
 */
using System.Configuration;

namespace Bravanex.Web.Configuration
{
    public sealed class IncludeCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new IncludeElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((IncludeElement)element).Id;
        }
    }
}

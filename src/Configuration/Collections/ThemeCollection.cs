/*
 * Reads the configured themes into ThemeElement entries keyed by their Id. The defaultThemeId
 * attribute is stored alongside them in the collection's own indexer.
 */
using System.Configuration;
using Bravanex.Web.UI.Theming.Configuration;

namespace Bravanex.Web.Configuration.Collections
{
    public sealed class ThemeCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// The theme used when the request carries no theme cookie.
        /// </summary>
        [ConfigurationProperty("defaultThemeId")]
        public string DefaultThemeId
        {
            get { return (string)this["defaultThemeId"]; }
            set { this["defaultThemeId"] = value; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ThemeElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keys are theme ids, the same kind of value that DefaultThemeId holds.
            return ((ThemeElement)element).Id;
        }
    }
}

using System.Configuration;
using Bravanex.Web.UI;
using Bravanex.Web.UI.Theming.Configuration;

namespace Bravanex.Web.Configuration
{
    /// <summary>
    /// Holds the cssManager settings: cache location and version, the include list, and the theming
    /// element. The build task and the HTTP module read Theming through this element.
    /// </summary>
    public sealed class CssManagerElement : ConfigurationElement
    {
        [ConfigurationProperty("cachePath")]
        public string CachePath
        {
            get { return (string)this["cachePath"]; }
            set { this["cachePath"] = value; }
        }
        
        [ConfigurationProperty("cacheVersion")]
        public string CacheVersion
        {
            get { return (string)this["cacheVersion"]; }
            set { this["cacheVersion"] = value; }
        }
        
        /// <summary>
        /// Items are written as "add" elements and stored in an IncludeCollection keyed by id.
        /// </summary>
        [ConfigurationProperty("includes")]
        [ConfigurationCollection(typeof(IncludeCollection), AddItemName = "add")]
        public IncludeCollection Includes
        {
            get { return (IncludeCollection)this["includes"]; }
            set { this["includes"] = value; }
        }

        [ConfigurationProperty("theming")]
        public ThemingElement Theming
        {
            get { return (ThemingElement)this["theming"]; }
            set { this["theming"] = value; }
        }
    }
}

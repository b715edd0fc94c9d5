using System.Configuration;
using Bravanex.Web.Configuration.Collections;

namespace Bravanex.Web.UI.Theming.Configuration
{
    /// <summary>
    /// Theme folders under BasePath, copied by BuildThemesTask into CachePath, where CssManager
    /// links them.
    /// </summary>
    public sealed class ThemingElement : ConfigurationElement
    {
        [ConfigurationProperty("themeCookieName")]
        public string ThemeCookieName
        {
            get { return (string)this["themeCookieName"]; }
            set { this["themeCookieName"] = value; }
        }

        [ConfigurationProperty("cachePath")]
        public string CachePath
        {
            get { return (string)this["cachePath"]; }
            set { this["cachePath"] = value; }
        }

        [ConfigurationProperty("basePath")]
        public string BasePath
        {
            get { return (string)this["basePath"]; }
            set { this["basePath"] = value; }
        }

        /// <summary>
        /// Includes and combine groups shared by every theme; its id and version are not read.
        /// </summary>
        [ConfigurationProperty("common")]
        public ThemeElement Common
        {
            get { return (ThemeElement)this["common"]; }
            set { this["common"] = value; }
        }

        [ConfigurationProperty("themes")]
        [ConfigurationCollection(typeof(ThemeElement), AddItemName = "theme")]
        public ThemeCollection Themes
        {
            get { return (ThemeCollection)this["themes"]; }
            set { this["themes"] = value; }
        }
    }
}

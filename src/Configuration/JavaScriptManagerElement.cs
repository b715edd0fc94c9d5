using System.Configuration;

namespace Bravanex.Web.Configuration
{
    /// <summary>
    /// Maps the javascriptManager element's attributes onto string properties and an includes list.
    /// The class does no parsing or checking of its own; values read back exactly as written in
    /// Web.config. The three convention prefixes are stored only here.
    /// </summary>
    public sealed class JavaScriptManagerElement : ConfigurationElement
    {        [ConfigurationProperty("cachePath")]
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

        [ConfigurationProperty("resourcePath")]
        public string ResourcePath
        {
            get { return (string)this["resourcePath"]; }
            set { this["resourcePath"] = value; }
        }

        [ConfigurationProperty("dependencyConventionPrefix")]
        public string DependencyConventionPrefix
        {
            get { return (string)this["dependencyConventionPrefix"]; }
            set { this["dependencyConventionPrefix"] = value; }
        }

        [ConfigurationProperty("resourceConventionPrefix")]
        public string ResourceConventionPrefix
        {
            get { return (string)this["resourceConventionPrefix"]; }
            set { this["resourceConventionPrefix"] = value; }
        }

        [ConfigurationProperty("afterLoadConventionPrefix")]
        public string AfterLoadConventionPrefix
        {
            get { return (string)this["afterLoadConventionPrefix"]; }
            set { this["afterLoadConventionPrefix"] = value; }
        }

        /// <summary>
        /// Each "add" child becomes an IncludeElement in an IncludeCollection keyed by its id.
        /// </summary>
        [ConfigurationCollection(typeof(IncludeElement), AddItemName = "add")]
        [ConfigurationProperty("includes")]
        public IncludeCollection Includes
        {
            get { return (IncludeCollection)this["includes"]; }
            set { this["includes"] = value; }
        }
    }
}

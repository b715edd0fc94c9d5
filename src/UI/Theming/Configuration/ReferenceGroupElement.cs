using System.Configuration;

namespace Bravanex.Web.UI.Theming.Configuration
{
    /// <summary>
    /// A combine group: the file Source, under its Version, built from the referenced includes.
    /// </summary>
    public sealed class ReferenceGroupElement : ConfigurationElementCollection
    {
        public ReferenceGroupElement()
        {
            AddElementName = "reference";
        }

        [ConfigurationProperty("id")]
        public string Id
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("source")]
        public string Source
        {
            get { return (string)this["source"]; }
            set { this["source"] = value; }
        }

        [ConfigurationProperty("version")]
        public string Version
        {
            get { return (string)this["version"]; }
            set { this["version"] = value; }
        }

        /// <summary>
        /// CssManager rewrites Source in memory to the theme's cache folder.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ReferenceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ReferenceElement)element).ReferenceId;
        }
    }
}

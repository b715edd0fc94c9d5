/*
 * Maps one theme entry of configuration to typed properties. The id, basePath and version
 * attributes are read as strings, the includes child is read as an IncludeCollection of add
 * entries, and the combine child is read as a ReferenceGroupCollection of group entries. Every
 * getter and setter goes through the element's indexer under the quoted configuration name, so
 * renaming a property leaves configuration files unaffected, while changing a quoted name changes
 * what those files must say.
 */
using System.Configuration;
using Bravanex.Web.Configuration;
using Bravanex.Web.Configuration.Collections;

namespace Bravanex.Web.UI.Theming.Configuration
{
    /// <summary>
    /// One theme folder: its includes, and combine groups built from them.
    /// </summary>
    public sealed class ThemeElement : ConfigurationElement
    {
        [ConfigurationProperty("id")]
        public string Id
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("basePath")]
        public string BasePath
        {
            get { return (string)this["basePath"]; }
            set { this["basePath"] = value; }
        }

        [ConfigurationProperty("version")]
        public string Version
        {
            get { return (string)this["version"]; }
            set { this["version"] = value; }
        }

        [ConfigurationProperty("includes")]
        [ConfigurationCollection(typeof(IncludeElement), AddItemName = "add")]
        public IncludeCollection Includes
        {
            get { return (IncludeCollection)this["includes"]; }
            set { this["includes"] = value; }
        }

        /// <summary>
        /// Groups are keyed by their id inside this collection, and each group's reference entries
        /// are keyed by refId.
        /// </summary>
        [ConfigurationProperty("combine")]
        [ConfigurationCollection(typeof(ReferenceGroupElement), AddItemName = "group")]
        public ReferenceGroupCollection Combine
        {
            get { return (ReferenceGroupCollection)this["combine"]; }
            set { this["combine"] = value; }
        }
    }
}

/*
 * Maps one component entry in configuration. Component.Resolve matches it by id, requires "type"
 * to load as exactly the requested type, and creates "implementation" through its parameterless
 * constructor.
 */
using System.Configuration;

namespace Bravanex.Web.Configuration
{
    public sealed class ComponentElement : ConfigurationElement
    {
        [ConfigurationProperty("id")]
        public string Id 
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("type")]
        public string TypeName
        {
            get { return (string)this["type"]; }
            set { this["type"] = value; }
        }

        [ConfigurationProperty("implementation")]
        public string ImplementationTypeName
        {
            get { return (string)this["implementation"]; }
            set { this["implementation"] = value; }
        }
    }
}

using System.Configuration;
using System.Web.Configuration;

namespace Bravanex.Web.Configuration
{
    /// <summary>
    /// Root "calipso" section holding the manager settings and component registrations.
    /// </summary>
    public sealed class CalipsoSection : ConfigurationSection
    {
        // Returns the configured section for the current web application
        public static CalipsoSection Current
        {
            // Read through the web configuration. BuildThemesTask opens Web.config through a file
            // map instead.
            get { return (CalipsoSection)WebConfigurationManager.GetSection("calipso"); }
        }
        
        // Gets or sets configuration for the Java ScriptManager
        [ConfigurationProperty("javascriptManager")]
        public JavaScriptManagerElement JavaScriptManager
        {
            get { return (JavaScriptManagerElement)this["javascriptManager"]; }
            set { this["javascriptManager"] = value; }
        }
        
        // Gets or sets configuration for the CssManager
        [ConfigurationProperty("cssManager")]
        public CssManagerElement CssManager
        {
            get { return (CssManagerElement)this["cssManager"]; }
            set { this["cssManager"] = value; }
        }

        // Implementation types for framework features
        [ConfigurationProperty("components", IsDefaultCollection = false, IsRequired=true)]
        [ConfigurationCollection(typeof(ComponentElement), AddItemName = "component")]
        public ComponentsElement Components
        {
            get { return (ComponentsElement)this["components"]; }
            set { this["components"] = value; }
        }
    }
}

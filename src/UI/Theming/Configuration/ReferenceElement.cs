using System.Configuration;

namespace Bravanex.Web.UI.Theming.Configuration
{
    public sealed class ReferenceElement : ConfigurationElement
    {
        /// <summary>
        /// The id of the include that the group takes in.
        /// </summary>
        [ConfigurationProperty("refId")]
        public string ReferenceId
        {
            get { return (string)this["refId"]; }
            set { this["refId"] = value; }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Bravanex.Web.Resources
{
    internal static class ResXUtility
    {
        /// <summary>
        /// Returns the string entries of a .resx file, name to value. Entries with a type of their
        /// own (files, images) are left out.
        /// </summary>
        internal static IDictionary<string, string> GetStringResources(string path)
        {
            return XDocument.Load(path).Root.Elements("data")
                .Where(data => data.Attribute("type") == null)
                .ToDictionary(data => (string)data.Attribute("name"), data => (string)data.Element("value"));
        }
    }
}

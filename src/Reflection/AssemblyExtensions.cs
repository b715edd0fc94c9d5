using System.IO;
using System.Reflection;

namespace Bravanex.Web.Reflection
{
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// Returns the text of the named manifest resource.
        /// </summary>
        internal static string GetEmbeddedResourceAsString(this Assembly assembly, string name)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

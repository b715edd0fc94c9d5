using System.Web.Script.Serialization;

namespace Bravanex.Web.Serialization
{
    /// <summary>
    /// JSON text through the framework's JavaScriptSerializer.
    /// </summary>
    internal sealed class JsonSerializer
    {
        private static readonly JsonSerializer _current = new JsonSerializer();

        internal static JsonSerializer Current
        {
            get { return _current; }
        }

        internal string Serialize(object some)
        {
            return new JavaScriptSerializer().Serialize(some);
        }

        /// <summary>
        /// Objects come back as dictionaries and arrays as object[].
        /// </summary>
        internal object Deserialize(string json)
        {
            return new JavaScriptSerializer().DeserializeObject(json);
        }
    }
}

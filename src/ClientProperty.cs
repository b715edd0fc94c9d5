/*
 * Holds a named value with an id, storing the name with its first letter lowered and printing
 * itself as "name: value".
 */
using System;

namespace Bravanex.Web
{
    public sealed class ClientProperty
    {
        private string _name;

        public Guid Id { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                // Null or empty input is ignored, so the earlier name stays; "FirstName" becomes
                // "firstName", and a single "X" becomes "x".
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > 1)
                    {
                        _name = char.ToLowerInvariant(value[0])+value.Substring(1);
                    }
                    else
                    {
                        _name = value.ToLowerInvariant();
                    }
                }
            }
        }

        public object Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Name, Value);
        }
    }
}

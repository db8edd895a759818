using System;
using System.Collections.Generic;

namespace Vellanex.Dallarel
{
    /// <summary>
    /// Named values of a request (query parameters or headers), read by name without regard to
    /// case. A name added again keeps its last value; a missing name reads as null.
    /// </summary>
    public class ParameterCollection
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, string value)
        {
            values[name] = value;
        }

        public string this[string name]
        {
            get
            {
                string value;
                return values.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}

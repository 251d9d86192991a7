using System.Collections.Generic;
using System.Globalization;

namespace GeServerAgent.Core
{
    /// <summary>
    /// One row of master data or of a player-data section: field name to text, read as the type
    /// asked for. A field that is missing or empty reads as the type's default.
    /// </summary>
    public class DataRecord
    {
        readonly Dictionary<string, string> _fields;

        public DataRecord(Dictionary<string, string> fields)
        {
            _fields = fields;
        }

        public bool Has(string name)
        {
            return !string.IsNullOrEmpty(GetString(name));
        }

        public string GetString(string name)
        {
            string value;
            return _fields.TryGetValue(name, out value) ? value : null;
        }

        public int GetInt(string name)
        {
            return Has(name) ? int.Parse(GetString(name), CultureInfo.InvariantCulture) : 0;
        }

        public long GetLong(string name)
        {
            return Has(name) ? long.Parse(GetString(name), CultureInfo.InvariantCulture) : 0;
        }

        public float GetFloat(string name)
        {
            return Has(name) ? float.Parse(GetString(name), CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>"1" and "true" (any case) read as true.</summary>
        public bool GetBool(string name)
        {
            var value = GetString(name);
            return value == "1" || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}

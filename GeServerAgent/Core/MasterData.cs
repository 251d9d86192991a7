using System.Collections.Generic;
using GeServerAgent.Utility;

namespace GeServerAgent.Core
{
    /// <summary>
    /// The master data the library loaded: one table per master name, each read from CSV whose
    /// first line names the fields.
    /// </summary>
    public static class MasterData
    {
        static readonly Dictionary<string, List<DataRecord>> _tables = new Dictionary<string, List<DataRecord>>();

        public static void Load(string masterName, string csv)
        {
            var table = new List<DataRecord>();
            var lines = GeCsv.Parse((csv ?? string.Empty).TrimStart('\uFEFF'));
            if (lines.Count > 0)
            {
                var header = lines[0];
                for (var i = 1; i < lines.Count; i++)
                {
                    var fields = new Dictionary<string, string>();
                    for (var j = 0; j < header.Length && j < lines[i].Length; j++)
                    {
                        fields[header[j].Trim()] = lines[i][j];
                    }
                    table.Add(new DataRecord(fields));
                }
            }
            _tables[masterName] = table;
        }

        /// <summary>The rows of a master; empty when the master was not loaded.</summary>
        public static IReadOnlyList<DataRecord> GetRows(string masterName)
        {
            List<DataRecord> table;
            return _tables.TryGetValue(masterName, out table) ? table : new List<DataRecord>();
        }
    }
}

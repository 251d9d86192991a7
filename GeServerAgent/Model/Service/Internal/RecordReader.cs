using System;
using System.Globalization;
using GeServerAgent.Core;

namespace GeServerAgent.Model.Service.Internal
{
    /// <summary>Reads the enum names, dates and id lists that master and player rows carry as text.</summary>
    internal static class RecordReader
    {
        /// <summary>The enum value a field names (any of its names, or its number); the fallback when empty.</summary>
        public static T GetEnum<T>(this DataRecord record, string name, T fallback = default(T)) where T : struct
        {
            T value;
            return record.Has(name) && Enum.TryParse(record.GetString(name), true, out value) ? value : fallback;
        }

        /// <summary>A date written "yyyy-MM-dd HH:mm:ss"; null when empty.</summary>
        public static DateTime? GetDate(this DataRecord record, string name)
        {
            return record.Has(name) ? DateTime.ParseExact(record.GetString(name), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : (DateTime?)null;
        }

        /// <summary>A list of ids written "1;2;3"; empty when the field is.</summary>
        public static long[] GetIds(this DataRecord record, string name)
        {
            return record.Has(name)
                ? Array.ConvertAll(record.GetString(name).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), s => long.Parse(s, CultureInfo.InvariantCulture))
                : new long[0];
        }
    }
}

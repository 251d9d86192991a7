using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Reading helpers shared by the item, shop, gacha, present and mission services: enums and
    /// times written in master and player data, and the player's core fields.
    /// </summary>
    internal static class ItemRecords
    {
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>An enum written by name or by number; the type's default when empty.</summary>
        public static T GetEnum<T>(this DataRecord record, string name) where T : struct
        {
            var value = record.GetString(name);
            return string.IsNullOrEmpty(value) ? default(T) : (T)Enum.Parse(typeof(T), value, true);
        }

        public static T? GetNullableEnum<T>(this DataRecord record, string name) where T : struct
        {
            return record.Has(name) ? record.GetEnum<T>(name) : (T?)null;
        }

        public static DateTime? GetTime(this DataRecord record, string name)
        {
            return record.Has(name) ? DateTime.ParseExact(record.GetString(name), TimeFormat, CultureInfo.InvariantCulture) : (DateTime?)null;
        }

        public static long? GetNullableLong(this DataRecord record, string name)
        {
            return record.Has(name) ? record.GetLong(name) : (long?)null;
        }

        /// <summary>A list written "a;b;c".</summary>
        public static List<string> GetList(this DataRecord record, string name)
        {
            return (record.GetString(name) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static string FormatTime(DateTime time)
        {
            return time.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Whether now (the server's clock) lies between the record's start_at and end_at.</summary>
        public static bool IsOpen(this DataRecord record)
        {
            var now = ServerClock.Now;
            var start = record.GetTime("start_at");
            var end = record.GetTime("end_at");
            return (!start.HasValue || start.Value <= now) && (!end.HasValue || now <= end.Value);
        }

        public static DataRecord Core => PlayerDataService.Instance.Core;

        public static IReadOnlyList<DataRecord> Section(string name)
        {
            return PlayerDataService.Instance.GetSection(name);
        }
    }
}

using System;
using System.Collections.Generic;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service.Internal
{
    /// <summary>
    /// The player's data as the server last sent it: the core fields ("player") and the sections
    /// ("player_data": units, items, parties...), each a list of records.
    /// </summary>
    public class PlayerDataService
    {
        public static PlayerDataService Instance { get; } = new PlayerDataService();

        readonly Dictionary<string, List<DataRecord>> _sections = new Dictionary<string, List<DataRecord>>();

        /// <summary>The core fields: player_id, name, level, banned, app_usage_status and the like.</summary>
        public DataRecord Core { get; private set; } = new DataRecord(new Dictionary<string, string>());

        /// <summary>A section's records; empty when the server has not sent that section.</summary>
        public IReadOnlyList<DataRecord> GetSection(string name)
        {
            List<DataRecord> section;
            return _sections.TryGetValue(name, out section) ? section : new List<DataRecord>();
        }

        /// <summary>Whether the server has stopped this player's account.</summary>
        public bool IsBanned()
        {
            return Core.GetBool("banned");
        }

        /// <summary>The account's usage status, named in "app_usage_status".</summary>
        public AppUsageStatus GetPlayerAppUsageStatus()
        {
            var value = Core.GetString("app_usage_status");
            return string.IsNullOrEmpty(value) ? default(AppUsageStatus) : (AppUsageStatus)Enum.Parse(typeof(AppUsageStatus), value);
        }

        /// <summary>Takes what an answer carried; what it did not carry stays as it was.</summary>
        internal void Apply(JObject player, JObject sections)
        {
            if (sections != null)
            {
                foreach (var section in sections.Properties())
                {
                    var records = new List<DataRecord>();
                    foreach (var item in section.Value.Children<JObject>())
                    {
                        records.Add(ToRecord(item));
                    }
                    _sections[section.Name] = records;
                }
            }

            if (player != null)
            {
                Core = ToRecord(player);
                PlayerDataWatcher.NotifyPlayerCoreDataUpdated();
            }
        }

        static DataRecord ToRecord(JObject item)
        {
            var fields = new Dictionary<string, string>();
            foreach (var property in item.Properties())
            {
                var value = property.Value as JValue;
                fields[property.Name] = value == null ? property.Value.ToString() : Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return new DataRecord(fields);
        }
    }
}

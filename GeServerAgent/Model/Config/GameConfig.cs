using System.Linq;
using GeServerAgent.Core;

namespace GeServerAgent.Model.Config
{
    /// <summary>
    /// Game-wide settings from the master "game_config" (fields key, value; a list is written
    /// with ";" between its items).
    /// </summary>
    public class GameConfig
    {
        public static GameConfig Data { get; private set; } = new GameConfig();

        public int RequiredGemsToRecoverStamina { get; private set; }

        /// <summary>Units whose stand images are shown while loading.</summary>
        public long[] LoadingUnitIds { get; private set; } = new long[0];

        public long LoadingUnitId => LoadingUnitIds.FirstOrDefault();

        /// <summary>A tip shown while loading (master loading_tip: title, content).</summary>
        public class LoadingTip
        {
            public string Title { get; set; }
            public string Content { get; set; }
        }

        public LoadingTip[] LoadingTips { get; private set; } = new LoadingTip[0];

        /// <summary>Squads allowed in a raid, by raid points spent (RaidConfig).</summary>
        public int[] RaidSquadCountByPoint { get; private set; } = new int[0];

        public static void Load()
        {
            var rows = MasterData.GetRows("game_config").ToDictionary(r => r.GetString("key"), r => r.GetString("value") ?? string.Empty);
            string value;
            Data = new GameConfig
            {
                RequiredGemsToRecoverStamina = rows.TryGetValue("required_gems_to_recover_stamina", out value) ? int.Parse(value) : 0,
                LoadingUnitIds = rows.TryGetValue("loading_unit_ids", out value) ? SplitList(value).Select(long.Parse).ToArray() : new long[0],
                LoadingTips = MasterData.GetRows("loading_tip").Select(r => new LoadingTip { Title = r.GetString("title"), Content = r.GetString("content") }).ToArray(),
                RaidSquadCountByPoint = rows.TryGetValue("raid_squad_count_by_point", out value) ? SplitList(value).Select(int.Parse).ToArray() : new int[0],
            };
        }

        static string[] SplitList(string value)
        {
            return value.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

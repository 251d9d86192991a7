using System;

namespace GeServerAgent.Model.Config
{
    /// <summary>Raid settings from the master data.</summary>
    public static class RaidConfig
    {
        /// <summary>
        /// How many squads may go into a raid for the raid points spent: the game_config list
        /// raid_squad_count_by_point, one entry per point from 1; past its end the last entry holds.
        /// </summary>
        public static int GetSquadCountByPoint(int point)
        {
            var counts = GameConfig.Data.RaidSquadCountByPoint;
            if (counts.Length == 0 || point < 1)
            {
                return 0;
            }
            return counts[Math.Min(point, counts.Length) - 1];
        }
    }
}

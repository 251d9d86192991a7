using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Raid
{
    /// <summary>What a defeated raid boss gave the player, by kind of reward.</summary>
    public class RaidRewardResult
    {
        public long PlayerRaidId { get; set; }
        public string BossName { get; set; }
        /// <summary>The player who found the boss.</summary>
        public string PlayerName { get; set; }
        public ItemReceiveState ItemReceiveState { get; set; }
        public Dictionary<RaidRewardType, List<BaseItemEntity>> Rewards { get; set; } = new Dictionary<RaidRewardType, List<BaseItemEntity>>();

        /// <summary>The kinds of reward that gave at least one item.</summary>
        public Dictionary<RaidRewardType, List<BaseItemEntity>> GetRewards() =>
            Rewards.Where(r => r.Value != null && r.Value.Count > 0).ToDictionary(r => r.Key, r => r.Value);
    }
}

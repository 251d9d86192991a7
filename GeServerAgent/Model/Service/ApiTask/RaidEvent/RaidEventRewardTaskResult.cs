using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service.ApiTask.Raid;

namespace GeServerAgent.Model.Service.ApiTask.RaidEvent
{
    /// <summary>
    /// The answer to a raid event's reward request: the tiers of one kind of reward, the scores
    /// they are measured by and what a receipt handed out.
    /// </summary>
    public class RaidEventRewardTaskResult
    {
        public List<RaidEventRewardStateResponse> RaidEventRewardStateList { get; set; } = new List<RaidEventRewardStateResponse>();
        public List<RaidRewardItem> RewardItems { get; set; } = new List<RaidRewardItem>();
        /// <summary>Expired when the rewards could no longer be received.</summary>
        public ItemReceiveState itemReceiveState { get; set; }
        /// <summary>Everyone's score: the damage dealt in all, or the bosses defeated in all.</summary>
        public long PublicScore { get; set; }
        /// <summary>The player has dealt the least damage that the public rewards ask for.</summary>
        public bool HasDoMinimalDamage { get; set; }
    }
}

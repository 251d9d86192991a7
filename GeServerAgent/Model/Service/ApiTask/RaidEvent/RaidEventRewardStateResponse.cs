using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Service.ApiTask.RaidEvent
{
    /// <summary>One reward tier of a raid event and whether the player has received it or may receive it.</summary>
    public class RaidEventRewardStateResponse
    {
        /// <summary>The tier's id in the raid event's rewards.</summary>
        public long event_rward_id { get; set; }
        /// <summary>The reward handed out (ItemService.GetReward).</summary>
        public long RewardId { get; set; }
        public RaidRewardType RewardType { get; set; }
        /// <summary>The score the tier asks for.</summary>
        public long RequiredScore { get; set; }
        public bool Received { get; set; }
        public bool receivable { get; set; }

        public bool Receivable => receivable;
    }
}

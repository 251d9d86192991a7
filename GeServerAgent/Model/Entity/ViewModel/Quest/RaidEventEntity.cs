using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A raid event, the items it opens raids with and gathers, and the player's score.</summary>
    public class RaidEventEntity
    {
        public long RaidEventId { get; set; }
        public long EventId { get; set; }
        public RaidEventType? RaidEventType { get; set; }
        /// <summary>A rerun of an earlier event.</summary>
        public bool IsAgain { get; set; }
        public long TargetValue { get; set; }
        public long PrivateScore { get; set; }
        public bool IsActive { get; set; }
        public BaseItemEntity QuestOpenItem { get; set; }
        public BaseItemEntity GatheringItem { get; set; }
        public int NextRaidOpenRequiredQuantity { get; set; }

        public long GetPrivateScore() => PrivateScore;

        /// <summary>The name of the score: the player's (isPrivate) or everyone's, which differs by event type.</summary>
        public string GetScoreLavel(bool isPrivate)
        {
            if (RaidEventType == Define.RaidEventType.BATTLE)
            {
                return isPrivate ? "発見撃破数" : "全体ダメージ";
            }
            return isPrivate ? "個人撃破数" : "全体撃破数";
        }

        public bool IsActiveEvent() => IsActive;

        public int NextRaidOpenRequiredCount() => NextRaidOpenRequiredQuantity;

        /// <summary>The item that opens the next raid, or null when none is needed.</summary>
        public BaseItemEntity NextRaidOpenRequiredItem() => NextRaidOpenRequiredQuantity > 0 ? QuestOpenItem : null;
    }
}

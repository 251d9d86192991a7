using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A stage of a quest (story, event, day-of-week, dungeon or raid) and the player's record on it.</summary>
    public class QuestStageEntity
    {
        public long StageId { get; set; }
        public QuestType QuestType { get; set; }
        /// <summary>The zone, day-of-week quest, event quest or dungeon the stage belongs to.</summary>
        public long ParentId { get; set; }
        public long SectionId { get; set; }
        public int SectionNumber { get; set; }
        /// <summary>The stage's place in its zone or event, from 1.</summary>
        public int FloorNumber { get; set; }
        /// <summary>A reprinted event stage's place among the reprint's stages.</summary>
        public int ReprintRegularStageNumber => FloorNumber;
        public string SectionName { get; set; }
        public string StageName { get; set; }
        public StageDifficulty Difficulty { get; set; }
        public long BattleMapId { get; set; }
        public long ClearRewardId { get; set; }
        public long MissionCompletedRewardId { get; set; }
        public int LimitedSquadCount { get; set; }
        public long RecommendedTotalPower { get; set; }
        public BattleAttribute RecommendedAttribute { get; set; }
        /// <summary>1 while the stage is hidden from the list.</summary>
        public int HiddenFlag { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public bool IsCleared { get; set; }
        /// <summary>How many times the player has cleared the stage.</summary>
        public int ClearCount { get; set; }
        /// <summary>The stamina a start takes.</summary>
        public int RequiredStamina { get; set; }
        /// <summary>How many starts a day the stage allows; 0 for no limit.</summary>
        public int DailyChallengeLimit { get; set; }
        /// <summary>The stories played before and after the map, or null.</summary>
        public string PreScenarioResourceId { get; set; }
        public string PostScenarioResourceId { get; set; }
        /// <summary>The player has opened the stage.</summary>
        public bool IsChallengeable { get; set; }
        public bool IsOpened => IsChallengeable;
        /// <summary>Items that let the player challenge the stage outside its times.</summary>
        public List<BaseItemEntity> QuestOpenItems { get; set; } = new List<BaseItemEntity>();
        public List<StageMissionStatusEntity> StageMissionStatuses { get; set; } = new List<StageMissionStatusEntity>();
        /// <summary>The stage missions the player has cleared, from the player's data.</summary>
        public List<long> ClearedStageMissionIds { get; set; } = new List<long>();

        /// <summary>Whether the stage has a daily limit of its own on starts.</summary>
        public bool IsLimited() => DailyChallengeLimit > 0;

        /// <summary>Marks each stage mission cleared or not from the player's cleared missions.</summary>
        public void SyncStageMissionPlayerData()
        {
            foreach (var status in StageMissionStatuses)
            {
                status.IsCleared = ClearedStageMissionIds.Contains(status.MissionId);
            }
        }
    }
}

/*
 * Holds one mission as data: its dates, its state, its progress counted up to MaxProgress, the
 * reward it grants, and a list of nested Condition records that each name what is asked for and
 * whether it is cleared.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Mission
{
    /// <summary>A mission, the player's progress on it and its reward.</summary>
    public class MissionEntity
    {
        public long MissionId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public MissionCategoryType Category { get; set; }
        public MissionAchievementTimingType AchievementTimingType { get; set; }
        public MissionState State { get; set; }
        /// <summary>
        /// Progresss is read against MaxProgress; a mission at 3 of 5 holds 3 here and 5 there.
        /// </summary>
        public long Progresss { get; set; }
        public long MaxProgress { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public RewardEntity Reward { get; set; }
        public List<Condition> Conditions { get; set; } = new List<Condition>();

        /// <summary>One thing the mission asks for; quest conditions name the stage.</summary>
        public class Condition
        {
            public MissionConditionType ConditionType { get; set; }
            public QuestType? QuestType { get; set; }
            /// <summary>
            /// QuestType, StageId and TargetId are nullable, so a condition that needs none of them
            /// leaves them null.
            /// </summary>
            public long? StageId { get; set; }
            public long? TargetId { get; set; }
            public bool IsCleared { get; set; }
        }
    }
}

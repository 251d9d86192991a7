using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A quest open on some days of the week; outside them an item can open it.</summary>
    public class DayOfWeekQuestEntity
    {
        public long DayOfWeekQuestId { get; set; }
        public string Name { get; set; }
        public string BannerResourceId { get; set; }
        /// <summary>The days the quest is open.</summary>
        public List<DayOfWeek> OpenDaysOfWeek { get; set; } = new List<DayOfWeek>();
        public List<BaseItemEntity> QuestOpenItems { get; set; } = new List<BaseItemEntity>();

        public bool IsChallengeableNow => OpenDaysOfWeek.Contains(GeServerAgent.Core.ServerClock.Now.DayOfWeek);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A dungeon: sections of stages opened one after another.</summary>
    public class DungeonQuestEntity
    {
        public long DungeonQuestId { get; set; }
        public string Name { get; set; }
        public string ResourceId { get; set; }
        /// <summary>The section the player picked, or null.</summary>
        public long? SelectedSectionId { get; set; }
        public List<QuestStageEntity> Stages { get; set; } = new List<QuestStageEntity>();

        /// <summary>Every floor of every section is cleared.</summary>
        public bool IsCleared => Stages.Count > 0 && Stages.All(s => s.IsCleared);

        /// <summary>The stages whose start time has come.</summary>
        public List<QuestStageEntity> GetStartableStages() => Stages.Where(s => s.StartAt <= GeServerAgent.Core.ServerClock.Now).ToList();
    }
}

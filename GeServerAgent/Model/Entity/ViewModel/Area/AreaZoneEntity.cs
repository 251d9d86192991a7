using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace GeServerAgent.Model.Entity.ViewModel.Area
{
    /// <summary>A zone of an area: its place on the map (in 1/100 world units) and whether it is open.</summary>
    public class AreaZoneEntity
    {
        public long ZoneId { get; set; }
        public long AreaId { get; set; }
        public int ZoneNumber { get; set; }
        public string Name { get; set; }
        public StageDifficulty Difficulty { get; set; }
        public string IconResourceId { get; set; }
        /// <summary>The animation the map plays when the zone newly opens.</summary>
        public string NewZoneAnimationName { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public bool IsChallengeable { get; set; }
        public List<QuestStageEntity> Stages { get; set; } = new List<QuestStageEntity>();

        /// <summary>The zone's stages of the given difficulty that the player has opened.</summary>
        public IEnumerable<QuestStageEntity> GetChallengeableStages(StageDifficulty difficulty) =>
            Stages.Where(s => s.Difficulty == difficulty && s.IsChallengeable);
    }
}

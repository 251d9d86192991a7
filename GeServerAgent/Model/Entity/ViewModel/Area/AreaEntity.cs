using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Area
{
    /// <summary>An area of the story map and its zones.</summary>
    public class AreaEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>The area's place on the story map, from 1.</summary>
        public int AreaNumber { get; set; }
        public string BannerImageResourceId { get; set; }
        public string BackgroundImageResourceId { get; set; }
        public string HardBackgroundImageResourceId { get; set; }
        public List<AreaZoneEntity> Zones { get; set; } = new List<AreaZoneEntity>();

        /// <summary>Every stage of the difficulty in the area is cleared.</summary>
        public bool IsCleared(StageDifficulty difficulty)
        {
            var stages = Zones.Where(z => z.Difficulty == difficulty).SelectMany(z => z.Stages).ToList();
            return stages.Count > 0 && stages.All(s => s.IsCleared);
        }

        /// <summary>The zones of the given difficulty that the player has opened.</summary>
        public List<AreaZoneEntity> FindChallengeableZones(StageDifficulty difficulty) =>
            Zones.Where(z => z.Difficulty == difficulty && z.IsChallengeable).ToList();
    }
}

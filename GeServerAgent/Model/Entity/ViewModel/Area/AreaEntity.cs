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
        public string BannerImageResourceId { get; set; }
        public string BackgroundImageResourceId { get; set; }
        public string HardBackgroundImageResourceId { get; set; }
        public List<AreaZoneEntity> Zones { get; set; } = new List<AreaZoneEntity>();

        /// <summary>The zones of the given difficulty that the player has opened.</summary>
        public List<AreaZoneEntity> FindChallengeableZones(StageDifficulty difficulty) =>
            Zones.Where(z => z.Difficulty == difficulty && z.IsChallengeable).ToList();
    }
}

using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>What pulling a facility down at a level gives back.</summary>
    public class HeadQuarterDestructionEntity
    {
        public long FacilityId { get; set; }
        public int Level { get; set; }
        public List<HeadQuarterRequiredItemEntity> Items { get; set; } = new List<HeadQuarterRequiredItemEntity>();
    }
}

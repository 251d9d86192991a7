using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>What a facility gives at one level (master data).</summary>
    public class HeadQuarterFacilitySpecEntity
    {
        public long FacilityId { get; set; }
        public int FacilityLevel { get; set; }
        public List<HeadQuarterFacilityAbilityEntity> Abilities { get; set; } = new List<HeadQuarterFacilityAbilityEntity>();
    }
}

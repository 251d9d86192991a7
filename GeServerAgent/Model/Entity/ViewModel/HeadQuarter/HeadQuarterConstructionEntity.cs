using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>Building a facility up to a level: what it needs and how long it takes (master data).</summary>
    public class HeadQuarterConstructionEntity
    {
        public long FacilityId { get; set; }
        /// <summary>The facility level the construction builds.</summary>
        public int Level { get; set; }
        public string Description { get; set; }
        /// <summary>Seconds.</summary>
        public long ConstructionTime { get; set; }
        /// <summary>The area the player must be able to challenge first.</summary>
        public long RequiredAreaId { get; set; }
        public List<HeadQuarterRequiredItemEntity> RequiredItems { get; set; } = new List<HeadQuarterRequiredItemEntity>();
    }
}

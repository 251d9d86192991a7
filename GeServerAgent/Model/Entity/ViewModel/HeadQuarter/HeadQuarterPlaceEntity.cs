using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>A plot of the headquarters: where it lies, its state and the facility built on it.</summary>
    public class HeadQuarterPlaceEntity
    {
        public long PlaceId { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public HeadQuarterPlaceState State { get; set; }
        public long? FacilityId { get; set; }
        public int FacilityLevel { get; set; }
        /// <summary>When the running construction or enhancement started and ends.</summary>
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
    }
}

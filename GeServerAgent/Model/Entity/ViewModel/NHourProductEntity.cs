using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel
{
    /// <summary>A product offered for a limited number of hours, shown in the home screen's frame.</summary>
    public class NHourProductEntity
    {
        public long Id { get; set; }
        public string ResourceId { get; set; }
        public DestinationPageType Destination { get; set; }
        public long? DestinationId { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        /// <summary>Products with a higher priority are shown first.</summary>
        public int Priority { get; set; }
    }
}

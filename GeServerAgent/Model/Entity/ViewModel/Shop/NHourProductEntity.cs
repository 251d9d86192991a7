using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Shop
{
    /// <summary>A product offered for a few hours only, and where its banner leads.</summary>
    public class NHourProductEntity
    {
        public long Id { get; set; }
        public string ResourceId { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public DestinationPageType Destination { get; set; }
        public long? DestinationId { get; set; }
    }
}

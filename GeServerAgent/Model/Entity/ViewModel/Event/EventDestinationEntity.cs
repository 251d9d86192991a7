using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Event
{
    /// <summary>A banner of the event list and the event page it opens.</summary>
    public class EventDestinationEntity
    {
        public string BannerResourceId { get; set; }
        public DestinationPageType? DestinationPageType { get; set; }
        public long DestinationId { get; set; }
        /// <summary>The exchange an ended event's banner leads to.</summary>
        public long? ExchangeId { get; set; }
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Home
{
    /// <summary>A banner of the home screen and where it leads (a page with an id, or a URL).</summary>
    public class HomeBannerEntity
    {
        public long Id { get; set; }
        public string ResourceId { get; set; }
        public DestinationPageType Destination { get; set; }
        public long? DestinationId { get; set; }
        public string DestinationUrl { get; set; }
    }
}

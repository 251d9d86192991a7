namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>A place to fish.</summary>
    public class FishingZoneEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>The quest zone that opens the place.</summary>
        public long AreaId { get; set; }
        public long AreaZoneId { get; set; }
        public long Chapter { get; set; }
        public string BackgroundResourceId { get; set; }
        public bool IsChallengeable { get; set; }
    }
}

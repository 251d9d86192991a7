namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>Where and with what bait the player fishes, and the player's fishing exp.</summary>
    public class FishingStatusEntity
    {
        public long FishingZoneId { get; set; }
        public long FishingBaitId { get; set; }
        public long Exp { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A raid open for the player, listed by priority with its banner.</summary>
    public class RaidEntity
    {
        public long Id { get; set; }
        public string RaidName { get; set; }
        public string BannerResourceId { get; set; }
        public int Priority { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>The player's expedition points and how far they are to the next point reward.</summary>
    public class PreExpeditionEntity
    {
        public long Point { get; set; }
        /// <summary>The points still needed for the next reward.</summary>
        public long RequiredPoint { get; set; }
        /// <summary>The points held over those the next reward needs, 0 to 1.</summary>
        public float ProgressRate { get; set; }
    }
}

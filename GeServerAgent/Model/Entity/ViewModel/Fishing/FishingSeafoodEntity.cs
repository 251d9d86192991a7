using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>A seafood of the fishing encyclopedia and the player's catches of it (sizes in 1/100 units).</summary>
    public class FishingSeafoodEntity
    {
        public long Id { get; set; }
        public ItemType ItemType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ResourceId { get; set; }
        public int CaughtCount { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }

        public bool IsFished() => CaughtCount > 0;
    }
}

using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>The ranking of a fishing event: the top players, the player's place and the score at each border rank.</summary>
    public class FishingEventRankingEntity
    {
        public long EventId { get; set; }
        public string Title { get; set; }
        /// <summary>What the scores measure (size or weight).</summary>
        public FishingUnit Unit { get; set; }
        public FishingRankingEntity MyRank { get; set; }
        public List<FishingRankingEntity> TopRankers { get; set; } = new List<FishingRankingEntity>();
        /// <summary>Border ranks; BorderScores holds the score at each, in the same order.</summary>
        public List<int> Borders { get; set; } = new List<int>();
        public List<long> BorderScores { get; set; } = new List<long>();
    }
}

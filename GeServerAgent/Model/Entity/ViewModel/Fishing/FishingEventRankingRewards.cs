using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>The rewards for a range of ranks of a fishing event.</summary>
    public class FishingEventRankingRewards
    {
        public int RankFrom { get; set; }
        public int RankTo { get; set; }
        public List<BaseItemEntity> Items { get; set; } = new List<BaseItemEntity>();

        /// <summary>"3" for a single rank, "4～10" for a range.</summary>
        public string GetLabel() => RankFrom == RankTo ? RankFrom.ToString() : $"{RankFrom}～{RankTo}";
    }
}

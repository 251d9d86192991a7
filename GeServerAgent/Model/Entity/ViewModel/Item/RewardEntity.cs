using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A reward: its label and picture, and the items it hands out.</summary>
    public class RewardEntity
    {
        public long RewardId { get; set; }
        public string Label { get; set; }
        public string ResourceId { get; set; }
        public List<BaseItemEntity> Items { get; set; } = new List<BaseItemEntity>();
    }
}

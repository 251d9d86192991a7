using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>A reward an expedition spot can give, by how well the expedition goes.</summary>
    public class ExpeditionAreaSpotRewardsEntity
    {
        public ExpeditionAreaSpotRewardType RewardType { get; set; }
        public ItemType ItemType { get; set; }
        public long? ItemID { get; set; }
        public int Quantity { get; set; }
    }
}

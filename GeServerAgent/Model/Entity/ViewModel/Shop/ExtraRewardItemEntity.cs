using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Shop
{
    /// <summary>A bonus item given with a purchase.</summary>
    public class ExtraRewardItemEntity
    {
        public ItemType ItemType { get; set; }
        public long SubId { get; set; }
        public int Quantity { get; set; }
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A gift that raises a unit's friendship by Value.</summary>
    public class FriendshipItemEntity : BaseItemEntity
    {
        public UnitGiftItemType GiftItemType { get; set; }
        public int Value { get; set; }
    }
}

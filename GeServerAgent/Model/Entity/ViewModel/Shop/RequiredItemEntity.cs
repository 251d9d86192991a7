using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Shop
{
    /// <summary>An item an exchange takes, how many it takes and how many the player holds.</summary>
    public class RequiredItemEntity
    {
        public ItemType RequiredItemType { get; set; }
        public long RequiredSubId { get; set; }
        public int RequiredPlusValue { get; set; }
        public int Price { get; set; }
        public long PossessionQuantity { get; set; }

        public bool hasEquipmentPlusValue() => RequiredItemType == ItemType.Accessory && RequiredPlusValue > 0;
    }
}

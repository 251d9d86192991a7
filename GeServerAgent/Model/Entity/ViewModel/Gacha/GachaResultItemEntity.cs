using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>One thing drawn: a unit (UnitId set) or an item.</summary>
    public class GachaResultItemEntity
    {
        public long? UnitId { get; set; }
        public ItemType? ItemType { get; set; }
        public long? ItemId { get; set; }
        public int? Quantity { get; set; }
        public int? PlusValue { get; set; }

        public bool hasEquipmentPlusValue() => ItemType == Define.ItemType.Accessory && PlusValue > 0;
    }
}

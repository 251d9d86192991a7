using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>
    /// An item filled from the player's inventory and the item master. An item never held has no
    /// CreatedAt; StartAt and EndAt bound the span it may be used and shown in.
    /// </summary>
    public class BaseItemEntity : IItemEntity
    {
        /// <summary>How long an item counts as new after it was first gained.</summary>
        public static readonly TimeSpan NewSpan = TimeSpan.FromDays(1);

        public long Id { get; set; }
        public ItemType ItemType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ResourceId { get; set; }
        public int Quantity { get; set; }
        public Rarity? Rarity { get; set; }
        public int PlusValue { get; set; }
        /// <summary>Kept out of the office's item list.</summary>
        public bool IsHideInOffice { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? StartAt { get; set; }
        public DateTime? EndAt { get; set; }

        public bool Having => Quantity > 0;

        /// <summary>Items of one master record share a key whatever their type.</summary>
        public long GetPrimaryKey() => ((long)(int)ItemType << 32) ^ Id;

        public bool IsNew() => CreatedAt.HasValue && DateTime.Now - CreatedAt.Value < NewSpan;

        public bool IsGained() => CreatedAt.HasValue;

        /// <summary>Whether now lies in the span the item is shown in.</summary>
        public bool IsShow()
        {
            var now = DateTime.Now;
            return (!StartAt.HasValue || StartAt.Value <= now) && (!EndAt.HasValue || now <= EndAt.Value);
        }

        /// <summary>An accessory copy that has been enhanced carries a plus value.</summary>
        public bool hasEquipmentPlusValue() => ItemType == ItemType.Accessory && PlusValue > 0;
    }
}

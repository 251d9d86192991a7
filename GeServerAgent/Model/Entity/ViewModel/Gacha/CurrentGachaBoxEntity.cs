using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>The player's box gacha: its boxes in order, the one drawn from now, and what a draw costs.</summary>
    public class CurrentGachaBoxEntity
    {
        public long GachaId { get; set; }
        public ItemType RequiredItemType { get; set; }
        public long RequiredItemId { get; set; }
        /// <summary>How many of the required item one draw takes.</summary>
        public int Price { get; set; }
        public bool IsResettable { get; set; }
        /// <summary>When the boxes may be reset; the box page words its message by it.</summary>
        public GachaBoxResettableTimingType GachaBoxResettableTimingType { get; set; }
        public long TargetGachaBoxContentId { get; set; }
        public List<CurrentGachaBoxContentEntity> PlayerGachaBoxContents { get; set; } = new List<CurrentGachaBoxContentEntity>();

        public CurrentGachaBoxContentEntity TargetGachaBoxContent =>
            PlayerGachaBoxContents.FirstOrDefault(c => c.GachaBoxContentId == TargetGachaBoxContentId);

        /// <summary>One box and the prizes left in it.</summary>
        public class CurrentGachaBoxContentEntity
        {
            public long GachaBoxContentId { get; set; }
            public string Name { get; set; }
            public List<CurrentGachaBoxContentDetailEntity> Details { get; set; } = new List<CurrentGachaBoxContentDetailEntity>();

            public int TotalContainedQuantity => Details.Sum(d => d.ContainedQuantity);

            public int CurrentTotalContainedQuantity => Details.Sum(d => d.ContainedQuantity - d.AcquiredQuantity);
        }

        /// <summary>One prize of a box: how many the box holds and how many have been drawn.</summary>
        public class CurrentGachaBoxContentDetailEntity
        {
            public long GahcaBoxContentDetailId { get; set; }
            public ItemType ItemType { get; set; }
            public long SubId { get; set; }
            public int Quantity { get; set; }
            public int PlusValue { get; set; }
            public bool IsFeatured { get; set; }
            public int DisplayPriority { get; set; }
            public int ContainedQuantity { get; set; }
            public int AcquiredQuantity { get; set; }

            public bool hasEquipmentPlusValue() => ItemType == ItemType.Accessory && PlusValue > 0;
        }
    }
}

using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Present
{
    /// <summary>A present in the player's present box.</summary>
    public class PresentEntity
    {
        public long? PlayerPresentId { get; set; }
        public ItemType ItemType { get; set; }
        public long? SubId { get; set; }
        public long Quantity { get; set; }
        public long? PlusValue { get; set; }
        public string PresentTitle { get; set; }
        public string Description { get; set; }
        /// <summary>Extra data of the present; for a gacha ticket, the image to show.</summary>
        public string Param1 { get; set; }
        /// <summary>The time to receive it by, or the time it was received.</summary>
        public DateTime LimitDate { get; set; }
        public bool IsReceived { get; set; }

        public bool hasEquipmentPlusValue() => ItemType == ItemType.Accessory && PlusValue > 0;
    }
}

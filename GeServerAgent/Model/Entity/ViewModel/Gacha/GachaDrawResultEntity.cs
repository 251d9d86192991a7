using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>The server's answer to a draw, and the payment it was drawn with.</summary>
    public class GachaDrawResultEntity
    {
        public ItemUsageState ItemUsageState { get; set; }
        public List<ResultItem> ResultItems { get; set; } = new List<ResultItem>();
        public List<long> NewUnitIds { get; set; } = new List<long>();
        public int GainedRainbowCoin { get; set; }
        /// <summary>0 when the draw gives no extra reward.</summary>
        public long RewardId { get; set; }
        /// <summary>The payment drawn with; null for a draw that was not paid for (the tutorial's).</summary>
        public GachaPaymentEntity Payment { get; set; }

        /// <summary>One thing drawn: a unit (UnitId set) or an item.</summary>
        public class ResultItem
        {
            public long? UnitId { get; set; }
            public ItemType? ItemType { get; set; }
            public long? ItemId { get; set; }
            public int? Quantity { get; set; }
            public int PlusValue { get; set; }

            public bool hasEquipmentPlusValue() => ItemType == Define.ItemType.Accessory && PlusValue > 0;
        }
    }
}

using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Shop
{
    /// <summary>A product of a shop: what it gives, what it costs and how often it can be bought.</summary>
    public class ShopItemEntity
    {
        public long Id { get; set; }
        /// <summary>A ShopType value.</summary>
        public int ShopType { get; set; }
        public ItemType ItemType { get; set; }
        public long SubId { get; set; }
        public int Quantity { get; set; }
        public int PlusValue { get; set; }
        public string ItemName { get; set; }
        public string Description { get; set; }
        public string ResourceId { get; set; }
        public ShopPaymentMethodType PaymentMethodType { get; set; }
        public int Price { get; set; }
        public int DiscountPrice { get; set; }
        public int DiscountLimitQuantity { get; set; }
        public int DiscountBoughtCount { get; set; }
        public CountResetType CountResetType { get; set; }
        public int LimitQuantity { get; set; }
        public int BoughtCount { get; set; }
        public long PossessionQuantity { get; set; }
        /// <summary>The product is used as soon as it is bought (a gacha draw, for one).</summary>
        public bool UseNow { get; set; }
        /// <summary>0 unless the product is bought by exchanging items.</summary>
        public long ExchangeId { get; set; }
        public ExchangeType ExchangeType { get; set; }
        public List<RequiredItemEntity> RequiredItems { get; set; } = new List<RequiredItemEntity>();
        public List<ExtraRewardItemEntity> ExtraRewards { get; set; } = new List<ExtraRewardItemEntity>();
        public long? NHourProductId { get; set; }
        public NHourProductEntity NHourProduct { get; set; }

        public bool IsNHourProduct() => NHourProductId.HasValue;

        public NHourProductEntity GetNHourProduct() => NHourProduct;

        public bool hasEquipmentPlusValue() => ItemType == ItemType.Accessory && PlusValue > 0;
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>One way to pay for a draw of a gacha: what is paid, how much, and for how many draws.</summary>
    public class GachaPaymentEntity
    {
        public long PaymentId { get; set; }
        public long GachaId { get; set; }
        public string GachaName { get; set; }
        public GachaPaymentMethodType PaymentMethodType { get; set; }
        public ItemType ItemType { get; set; }
        public long SubId { get; set; }
        public int Price { get; set; }
        public int DrawCount { get; set; }
        public bool CanPlay { get; set; }
        /// <summary>The draw is sold at a discount.</summary>
        public bool IsDiscount { get; set; }
        /// <summary>The shop product bought to pay for the draw with platform points, or null.</summary>
        public Shop.ShopItemEntity ItemPrice { get; set; }
        public Rarity? GuaranteedRarity { get; set; }
    }
}

using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace GeServerAgent.Model.Entity.ViewModel.Shop
{
    /// <summary>The server's answer to a purchase or an exchange.</summary>
    public class ShopResultEntity
    {
        public long BeforeQuantity { get; set; }
        public long AfterQuantity { get; set; }
        public ItemUsageState ItemUsageState { get; set; }
        public ItemReceiveState ItemReceiveState { get; set; }
        /// <summary>Set when the product was a gacha draw used at once.</summary>
        public GachaDrawResultEntity GachaResult { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// The shop types under the names the shop list uses (a shop item's ShopType is the number):
    /// the gem exchange, the expansion shop and the exchange of goods.
    /// </summary>
    public static class SHOP_TYPE
    {
        public const int EXCHANGE = (int)ShopType.Gem;
        public const int EXPANSION = (int)ShopType.Expansion;
        public const int EXCHANGE_SCOUT_SCREENS = (int)ShopType.Exchange;
    }
}

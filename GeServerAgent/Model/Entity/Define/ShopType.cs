namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Kind of shop an item is sold in; 4 is the expansion shop and 5 the exchange, as the shop screens compare them.
    /// </summary>
    public enum ShopType
    {
        Torvatra = 2,
        Gem = 3,
        Expansion = 4,
        Exchange = 5,
    }
}

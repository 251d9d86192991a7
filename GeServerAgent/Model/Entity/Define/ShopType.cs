namespace GeServerAgent.Model.Entity.Define
{
    public enum ShopType
    {
        Torvatra = 0,
        Gem = 1,
        Expansion = 2,
        Exchange = 3,
    }
}

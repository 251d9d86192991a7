namespace GeServerAgent.Model.Entity.Define
{
    public enum SHOP_TYPE
    {
        EXCHANGE = 0,
        EXPANSION = 1,
        EXCHANGE_SCOUT_SCREENS = 2,
    }
}

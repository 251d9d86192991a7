namespace GeServerAgent.Model.Entity.Define
{
    public enum SHOP_PAYMENT_METHOD_TYPE
    {
        IN_APP_BILLING = 0,
    }
}

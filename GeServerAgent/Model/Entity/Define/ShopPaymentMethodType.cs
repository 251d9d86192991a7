/*
 * Shop payment methods numbered 0 to 3, with FreeGem as the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ShopPaymentMethodType
    {
        FreeGem = 0,
        ChallengeCurrency = 1,
        Dmmpoint = 2,
        Exchange = 3,
    }
}

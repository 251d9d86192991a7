namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// The payment methods under the names the shop list uses.
    /// </summary>
    public static class SHOP_PAYMENT_METHOD_TYPE
    {
        /// <summary>Paid with the platform's points through in-app billing.</summary>
        public const ShopPaymentMethodType IN_APP_BILLING = ShopPaymentMethodType.Dmmpoint;
    }
}

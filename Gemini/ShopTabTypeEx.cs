/*
 * Gives each shop tab its Japanese display name. A value outside the four known tabs gets the
 * label for "undefined" instead of throwing.
 */
namespace Gemini
{
    public static class ShopTabTypeEx
    {
        public static string GetTabName(this ShopTabType shopTabType)
        {
            switch (shopTabType)
            {
                case ShopTabType.Point: return "ポイント";
                case ShopTabType.Stone: return "ジェム";
                case ShopTabType.Expansion: return "拡張";
                case ShopTabType.Exchange: return "交換所";
                default: return "未定義";
            }
        }
    }
}

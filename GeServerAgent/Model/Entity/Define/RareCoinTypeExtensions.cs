/*
 * Gives a rare coin kind its display label.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public static class RareCoinTypeExtensions
    {
        /// <summary>
        /// The display name of the coin.
        /// </summary>
        public static string GetLabel(this RareCoinType rareCoinType)
        {
            switch (rareCoinType)
            {
                case RareCoinType.Rainbow:
                    return "レインボーレアコイン";
                default:
                    // RainbowPlatinum lands here and shows as its enum name; a value cast from an
                    // undefined number shows as that number.
                    return rareCoinType.ToString();
            }
        }
    }
}

/*
 * Extension methods that map each GachaTabType to its display label and to the view layer flag
 * used when switching tabs. GachaPageTabMenuModel calls both when it builds its items.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Gacha
{
    public static class GachaTabTypeEx
    {
        /// <summary>
        /// ガチャタブ画面で表示するタブ名を返す
        /// </summary>
        /// <returns></returns>
        public static string GetTabName(this GachaTabType gachaTabType)
        {
            switch (gachaTabType)
            {
                case GachaTabType.LimitedGacha:
                    return "期間限定";

                case GachaTabType.GemGacha:
                    return "冥霊石";

                case GachaTabType.FriendGacha:
                    return "フレンド";

                case GachaTabType.TicketGacha:
                    return "チケット";

                default:
                    // Values not listed get a placeholder label instead of an exception.
                    return "未定義";
            }
        }

        /// <summary>
        /// ガチャタブ画面の切り替え用のレイヤーととして表示する画面のViewLayerFlagNameを返す
        /// </summary>
        /// <returns></returns>
        public static ViewLayerFlagName GetViewLayerFlagName(this GachaTabType gachaTabType)
        {
            switch (gachaTabType)
            {
                case GachaTabType.LimitedGacha:
                    return ViewLayerFlagName.GachaLimitedMain;

                case GachaTabType.GemGacha:
                    return ViewLayerFlagName.GachaGemMain;

                case GachaTabType.FriendGacha:
                    return ViewLayerFlagName.GachaFriendPointlMain;

                case GachaTabType.TicketGacha:
                    return ViewLayerFlagName.GachaTicketMain;

                default:
                    // Values not listed fall back to the limited gacha screen, the same as
                    // LimitedGacha.
                    return ViewLayerFlagName.GachaLimitedMain;
            }
        }
    }
}

namespace Gemini.Config
{
    /// <summary>
    /// 売却ダイアログの設定値を扱うクラス
    /// </summary>
    public class PartySellDialogConfig
    {
        /// <summary>
        /// 次の数量アップまでに必要なゴルトを文字列で取得する
        /// </summary>
        /// <param name="amount">数量</param>
        /// <returns>ゴルト表記の文字列</returns>
        public static string GetAmountLabel(long amount)
        {
            // Plain number with no thousands separator: 12000 becomes "12000ゴルト".
            return $"{amount}ゴルト";
        }

        /// <summary>
        /// プレイヤー所持ゴルトを取得する
        /// </summary>
        /// <returns>所持ゴルト値</returns>
        public static int GetPlayerGold()
        {
            // These three methods return fixed values and read no player data.
            return 10000;
        }

        /// <summary>
        /// プレイヤー所持金貨を取得する
        /// </summary>
        public static int GetPlayerRarityGoldCoin()
        {
            return 100;
        }

        /// <summary>
        /// プレイヤー所持銀貨を取得する
        /// </summary>
        public static int GetPlayerRaritySilverCoin()
        {
            return 500;
        }
    }
}

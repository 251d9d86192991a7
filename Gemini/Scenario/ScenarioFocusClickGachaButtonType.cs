namespace Gemini.Scenario
{
    /// <summary>
    /// Listed in the order of the gacha tutorial flow: draw, confirm, close, go home.
    /// </summary>
    public enum ScenarioFocusClickGachaButtonType
    {

        /// <summary>
        /// 11連ボタン
        /// </summary>
        gem11GachaButton,
        /// <summary>
        /// 確認ポップアップの確認ボタン
        /// </summary>
        confirmationOkButton,
        /// <summary>
        /// ガチャ結果表示を閉じるボタン
        /// </summary>
        resultCloseButton,
        /// <summary>
        /// ホームボタン
        /// </summary>
        homeButton
    }
}

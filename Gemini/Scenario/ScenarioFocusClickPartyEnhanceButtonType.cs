namespace Gemini.Scenario
{
    /// <summary>
    /// 強化ボタンで強調表示が必要なパーツの種類
    /// </summary>
    public enum ScenarioFocusClickPartyEnhanceButtonType
    {
        /// <summary>
        /// ボタン1
        /// </summary>
        button1,
        /// <summary>
        /// ボタン2
        /// </summary>
        button2

    }
}

namespace Gemini.Scenario
{
    /// <summary>
    /// ホーム画面で強調表示が必要なパーツの種類
    /// </summary>
    public enum ScenarioFocusClickHomeButtonType
    {
        /// <summary>
        /// ガチャ
        /// </summary>
        gachaButton,
        /// <summary>
        /// ミッション
        /// </summary>
        panelMissionButton,
        /// <summary>
        /// ユニット
        /// </summary>
        unitButton

    }
}

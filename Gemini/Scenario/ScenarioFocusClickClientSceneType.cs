namespace Gemini.Scenario
{
    /// <summary>
    /// Lowercase names that match the scenario text exactly.
    /// </summary>
    public enum ScenarioFocusClickClientSceneType
    {
        /// <summary>
        /// 戦闘画面
        /// </summary>
        battle,
        /// <summary>
        /// 戦力強化
        /// </summary>
        partyEnhance,
        /// <summary>
        /// ホーム
        /// </summary>
        home,
        /// <summary>
        /// ガチャ
        /// </summary>
        gacha
    }
}

namespace Gemini.Scenario
{
    /// <summary>
    /// Unit is value zero.
    /// </summary>
    public enum ScenarioTargetOfMedalType
    {
        /// <summary>
        /// 味方（所持ユニット）
        /// </summary>
        Unit,

        /// <summary>
        /// 敵
        /// </summary>
        Enemy,
    }
}

namespace Gemini.Scenario
{
    /// <summary>
    /// Default is value zero.
    /// </summary>
    public enum ScenarioFilterEffectTargetType
    {
        /// <summary>
        /// デフォルト
        /// </summary>
        Default,

        /// <summary>
        /// アイコンのみ
        /// </summary>
        Icon,

        /// <summary>
        /// アイコンとポートレートの両方
        /// </summary>
        Both
    }
}

namespace Gemini.Scenario
{
    /// <summary>
    /// Lowercase names that must match the scenario data text exactly.
    /// </summary>
    public enum ScenarioAgeType
    {
        all,
        /// <summary>
        /// R18
        /// </summary>
        r18
    }
}

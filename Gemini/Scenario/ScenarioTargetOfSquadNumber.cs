namespace Gemini.Scenario
{
    /// <summary>
    /// No_1 has value zero, so convert to a squad number by adding one, for example No_3 is 2 and
    /// becomes squad 3.
    /// </summary>
    public enum ScenarioTargetOfSquadNumber
    {
        /// <summary>
        /// １号車
        /// </summary>
        No_1,

        /// <summary>
        /// ２号車
        /// </summary>
        No_2,

        /// <summary>
        /// ３号車
        /// </summary>
        No_3,

        /// <summary>
        /// ４号車
        /// </summary>
        No_4,

        /// <summary>
        /// ５号車
        /// </summary>
        No_5,

        /// <summary>
        /// ６号車
        /// </summary>
        No_6,
    }
}

namespace Gemini.Scenario.Editor
{
    /// <summary>
    /// Editor用フィールド
    /// </summary>
    public static class Field
    {
        /// <summary>
        /// シナリオを再生するかどうか
        /// </summary>
        public static bool IsPlayScenario = false;
    }
}

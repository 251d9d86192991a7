namespace Gemini.ScenarioEditor
{
    /// <summary>
    /// Category names of scenario commands, as ScenarioCommandAttribute.Category takes them.
    /// </summary>
    public static class ScenarioCommandCategoryType
    {
        public const string System = "System";
    }
}

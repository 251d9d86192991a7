namespace Gemini.ScenarioEditor
{
    /// <summary>
    /// Category names the scenario editor groups commands under.
    /// </summary>
    public static class ScEditorConst
    {
        public const string CatText = "Text";
    }
}

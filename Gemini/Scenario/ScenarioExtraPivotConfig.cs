/*
 * Turns a slash-separated extra name into its pivot: every slash becomes an underscore, then
 * GetEnumExtraName and GetPivot resolve it.
 */
using UnityEngine;
using Gemini.Config;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    public static class ScenarioExtraPivotConfig
    {
        public static Vector2 GetExtraPivot(string str)
        {
            return str.Replace("/", "_").GetEnumExtraName().GetPivot();
        }
    }
}

/*
 * Converts a medal name to ScenarioMedalType by matching each member's formatted name exactly; any
 * unmatched string, null included, returns burst.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    public static class ScenarioMedalTypeEx
    {
        /// <summary>
        /// 文字列を列挙型に変換するメソッド.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ScenarioMedalType ConvertStringToScenarioMedalType(this string str)
        {
            foreach (ScenarioMedalType type in System.Enum.GetValues(typeof(ScenarioMedalType)))
            {
                // Formatting with "{0}" yields the same text as the member's name.
                if (string.Format("{0}", type) == str)
                {
                    return type;
                }
            }
            return ScenarioMedalType.burst;
        }
    }
}

/*
 * Converts a background name from a scenario script into ScenarioBackgroundColorType by comparing
 * it exactly and case-sensitively with each enum member's name in turn. Any unmatched string, null
 * included, logs a warning and yields nature.
 */
using UnityEngine;
using GeServerAgent.Utility;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    public static class ScenarioBackgroundColorTypeEx
    {
        /// <summary>
        /// スクリプトに記載された背景文字列を変換します。
        /// マッチしない場合はデフォルト値を返します。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ScenarioBackgroundColorType GetBackgroundColorType(this string str)
        {
            foreach (ScenarioBackgroundColorType type in System.Enum.GetValues(typeof(ScenarioBackgroundColorType)))
            {
                // A null string never equals a member name, so it falls through to the default.
                if (type.ToString() == str)
                {
                    return type;
                }
            }
            // デフォルトはnature
            GeLogger.Warning(string.Format("[string extention] BackgroundColorType retun default value => {0}", ScenarioBackgroundColorType.nature));
            return ScenarioBackgroundColorType.nature;
        }
    }
}

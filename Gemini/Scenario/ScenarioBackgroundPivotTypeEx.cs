/*
 * Maps a background pivot direction to a normalized pivot where x runs from 0 to 1 left to right
 * and y runs from 0 to 1 bottom to top. For example, Top gives (0.5, 1) and LeftDown gives (0, 0).
 */
using UnityEngine;

namespace Gemini.Scenario
{
    public static class ScenarioBackgroundPivotTypeEx
    {
        /// <summary>
        /// 360度ピボット位置を返す
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Vector2 GetPivot(this ScenarioBackgroundPivotType type)
        {
            switch (type)
            {
                case ScenarioBackgroundPivotType.Top:
                    return new Vector2(0.5f, 1f);
                case ScenarioBackgroundPivotType.RightTop:
                    return new Vector2(1f, 1f);
                case ScenarioBackgroundPivotType.Right:
                    return new Vector2(1f, 0.5f);
                case ScenarioBackgroundPivotType.RightDown:
                    return new Vector2(1f, 0f);
                case ScenarioBackgroundPivotType.Down:
                    return new Vector2(0.5f, 0);
                case ScenarioBackgroundPivotType.LeftDown:
                    return new Vector2(0f, 0f);
                case ScenarioBackgroundPivotType.Left:
                    return new Vector2(0, 0.5f);
                case ScenarioBackgroundPivotType.LeftTop:
                    return new Vector2(0, 1);
                // The default label shares Center's body, so any value without its own case,
                // including an undefined number cast to the enum, is pivoted at the middle (0.5,
                // 0.5).
                default:
                case ScenarioBackgroundPivotType.Center:
                    return new Vector2(0.5f, 0.5f);
            }
        }
    }
}

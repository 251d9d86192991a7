using UnityEngine;

namespace Gemini.Scenario
{
    public static class ScenarioBackgroundColorEx
    {
        /// <summary>
        /// The colour of a background colour name as the script writes it (unknown names are nature,
        /// see GetBackgroundColorType).
        /// </summary>
        public static Color GetColor(this string colorName)
        {
            return colorName.GetBackgroundColorType().GetColor();
        }

        /// <summary>
        /// The tint a background colour puts on the screen; nature leaves the image as it is.
        /// </summary>
        public static Color GetColor(this ScenarioBackgroundColorType colorType)
        {
            switch (colorType)
            {
                case ScenarioBackgroundColorType.black: return new Color(0f, 0f, 0f, 1f);
                case ScenarioBackgroundColorType.gray: return new Color(0.5f, 0.5f, 0.5f, 1f);
                case ScenarioBackgroundColorType.red: return new Color(1f, 0f, 0f, 1f);
                case ScenarioBackgroundColorType.green: return new Color(0f, 1f, 0f, 1f);
                case ScenarioBackgroundColorType.blue: return new Color(0f, 0f, 1f, 1f);
                case ScenarioBackgroundColorType.pink: return new Color(1f, 0.75f, 0.8f, 1f);
                case ScenarioBackgroundColorType.yellow: return new Color(1f, 1f, 0f, 1f);
                case ScenarioBackgroundColorType.orange: return new Color(1f, 0.5f, 0f, 1f);
                case ScenarioBackgroundColorType.brown: return new Color(0.6f, 0.4f, 0.2f, 1f);
                case ScenarioBackgroundColorType.yello_green: return new Color(0.6f, 0.8f, 0.2f, 1f);
                case ScenarioBackgroundColorType.light_blue: return new Color(0.5f, 0.8f, 1f, 1f);
                case ScenarioBackgroundColorType.purple: return new Color(0.5f, 0f, 0.5f, 1f);
                // nature, white and pure_white: white, which leaves the image's own colours.
                default: return Color.white;
            }
        }
    }
}

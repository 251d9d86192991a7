/*
 * Maps a scenario colour value to a Unity Color: seven basic colours are built inline, and the
 * rest are looked up by their enum name through ScenarioColorName.
 */
using UnityEngine;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    public static class ScenarioColorTypeEx
    {
        public static Color GetColor(this ScenarioColorType colorType)
        {
            switch(colorType)
		    {
                // Components run from 0 to 1, and alpha is 1 in every inline case, so each of
                // these colours is fully opaque.
                case ScenarioColorType.black:
                    return new Color(0, 0, 0, 1);
                case ScenarioColorType.white:
                    return new Color(1, 1, 1, 1);
                case ScenarioColorType.red:
                    return new Color(1, 0, 0, 1);
                case ScenarioColorType.green:
                    return new Color(0, 1, 0, 1);
                case ScenarioColorType.blue:
                    return new Color(0, 0, 1, 1);
                case ScenarioColorType.yellow:
                    return new Color(1, 1, 0, 1);
                // Purple here is pure magenta: full red and blue, no green.
                case ScenarioColorType.purple:
                    return new Color(1, 0, 1, 1);
                // The other colours as their names give them; unknown ones become opaque black.
                default:
                    return ScenarioColorName.GetColor(colorType.ToString());
		    }
        }
    }
}

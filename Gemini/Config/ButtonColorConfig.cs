/*
 * Provides opaque white and a half-transparent gray for disabled buttons, with channels written as
 * 0–255 and divided by 255f into Unity's 0–1 range.
 */
using UnityEngine;

namespace Gemini.Config
{
    public static class ButtonColorConfig
    {
        private static Color white = new Color(255 / 255f, 255 / 255f, 255 / 255f, 1F);
        private static Color disableColor = new Color( 200 / 255f, 200 / 255f, 200 / 255f, 0.5f );

        public static Color White { get { return white; } }
        public static Color DisableColor { get { return disableColor; } }
    }
}

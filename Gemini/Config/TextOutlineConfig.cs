/*
 * Applies one of four text-and-outline color pairs to a UI Text. The public SwitchColor maps a
 * TextColorType to two of the five stored colors. It passes them to the private overload, which
 * sets the text color and recolors the Text's Outline components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Config
{

    /// <summary>
    /// テキスト・アウトライン設定値を扱うクラス
    /// </summary>
    public static class TextOutlineConfig
    {
        /// <summary>
        /// 白
        /// </summary>
        private static Color white = new Color32(255, 255, 255, 255); // white

        /// <summary>
        /// 白を取得する
        /// </summary>
        /// <returns>白の色</returns>
        public static Color GetWhite() { return white; }

        /// <summary>
        /// 濃い青
        /// </summary>
        private static Color darkBlue = new Color32(0, 24, 84, 255); // darkBlue

        /// <summary>
        /// 濃い青を取得する
        /// </summary>
        /// <returns>濃い青の色</returns>
        public static Color GetDarkBlue() { return darkBlue; }

        /// <summary>
        /// 黄
        /// </summary>
        private static Color yellow = new Color32(255, 248, 0, 255); // yellow

        /// <summary>
        /// 黄
        /// </summary>
        /// <returns>黄の色</returns>
        public static Color GetYellow() { return yellow; }

        /// <summary>
        /// 赤
        /// </summary>
        private static Color red = new Color32(255, 0, 0, 255); // red

        /// <summary>
        /// 赤
        /// </summary>
        /// <returns>赤の色</returns>
        public static Color GetRed() { return red; }

        /// <summary>
        /// 茶
        /// </summary>
        private static Color brown = new Color32(43, 15, 3, 255); // brown

        /// <summary>
        /// 茶
        /// </summary>
        /// <returns>茶の色</returns>
        public static Color GetBrown() { return brown; }

        /// <summary>
        /// Takes the enum first, which separates it from the private (Text, Color, Color) overload.
        /// </summary>
        public static void SwitchColor(TextColorType colorType, Text text)
        {
            switch (colorType)
            {
                case TextColorType.TextWhite_LineBlue:
                    SwitchColor(text, GetWhite(), GetDarkBlue());
                    break;
                case TextColorType.TextWhite_LineBrown:
                    SwitchColor(text, GetWhite(), GetBrown());
                    break;
                case TextColorType.TextYellow_LineBlue:
                    SwitchColor(text, GetYellow(), GetDarkBlue());
                    break;
                case TextColorType.TextRed_LineWhite:
                    SwitchColor(text, GetRed(), GetWhite());
                    break;
                // Any other TextColorType value leaves the Text unchanged.
                default:
                    break;
            }
        }

        private static void SwitchColor(Text text, Color textCol, Color outlineCol)
        {
            text.color = textCol;
            // Only Outline components are returned, so a plain Shadow on the same object keeps its
            // color. When there are none, the array is empty and the loop does nothing.
            var shadows = text.GetComponents<Outline>();
            if(shadows != null)
            {
                foreach(var s in shadows)
                {
                    // Outline derives from Shadow, so this cast always succeeds.
                    var shadow = (Shadow)s;
                    // Each outline keeps its current alpha, and only RGB comes from the chosen
                    // color. Color is a struct passed by value, so this does not change the stored
                    // static colors.
                    outlineCol.a = shadow.effectColor.a;
                    shadow.effectColor = outlineCol;
                }
            }
        }
    }
}

/*
 * Holds the sprite names for shared UI parts, grouped by part in nested classes, so callers can
 * write CommonComponentSpriteName.Button.ButtonTallWideBlueOn instead of repeating the raw string.
 * There is no state and there are no methods; every member is a const string. Because they are
 * constants, each value is copied into the calling code when it is compiled, so a renamed sprite
 * also needs its callers rebuilt. Each value must match the name the sprite is loaded under, since
 * nothing here checks that the sprite exists.
 */
using Gemini.Config;

namespace Gemini
{
    /// <summary>
    /// Container only: the nested classes carry the constants, and this class has no members of its
    /// own.
    /// </summary>
    public class CommonComponentSpriteName
    {
        /// <summary>
        /// Sprite names for the common dialog box.
        /// </summary>
        public class Dialog
        {

            /// <summary>
            /// The mask, frame and title share the Common_Dialog_D01 prefix, so they come from the
            /// same artwork set.
            /// </summary>
            public const string Mask = "Common_Dialog_D01Mask";
            public const string Frame = "Common_Dialog_D01frame";
            public const string Title = "Common_Dialog_D01title";

            /// <summary>
            /// Unlike the three names above, this one has no Common_ prefix; it is the text
            /// background for adventure dialogs.
            /// </summary>
            public const string AdventureDialogTextBg = "AdventureDialog_Textbg";
        }

        /// <summary>
        /// Sprite names for the common window: a mask, a frame and a texture.
        /// </summary>
        public class Window
        {
            public const string Mask = "Common_Window_Mask";
            public const string Frame = "Common_Window_Frame";
            public const string Texture = "Common_Window_texture";
        }

        /// <summary>
        /// Each name is built as Button + a height word + a width word + a colour, and the blue and
        /// red ones add an On or Off suffix for the two states; for example, ButtonTallWideBlueOn
        /// pairs with ButtonTallWideBlueOff. Each Black variant has a single name with no On/Off
        /// pair. The size words are explained in the comment below.
        /// </summary>
        public class Button
        {
            // ボタンサイズの補足説明
            // Wide :横長よりな長方形
            // Medium: 正方形より横長な長方形  
            // Narrow: 縦より長い長方形
            // Tall : 横幅より高さのある長方形
            // Short : 高さより横幅のある長方形
            // Very : 画像比較でひとまわり小さいもの
            public const string ButtonTallWideBlueOn = "Common_Button_02Button_on";
            public const string ButtonTallWideBlueOff = "Common_Button_02Button_off";
            public const string ButtonTallWideRedOn = "Common_Button_01Button_on";
            public const string ButtonTallWideRedOff = "Common_Button_01Button_off";
            public const string ButtonTallWideBlack = "Common_Button_03Button_03";
            public const string ButtonTallMediumBlueOn = "Common_Button_09Button_on";
            public const string ButtonTallMediumBlueOff = "Common_Button_09Button_off";
            public const string ButtonTallNarrowBlueOn = "Common_Button_16Button_on";
            public const string ButtonTallNarrowBlueOff = "Common_Button_16Button_off";
            public const string ButtonTallNarrowRedOn = "Common_Button_04Button_on";
            public const string ButtonTallNarrowRedOff = "Common_Button_04offButton_off";
            public const string ButtonTallNarrowBlack = "Common_Button_15Button_on";
            public const string ButtonMediumWideBlueOn = "Common_Button_06Button_on";
            public const string ButtonMediumWideBlueOff = "Common_Button_06offButton_off";
            public const string ButtonMediumWideRedOn = "Common_Button_05Button_on";
            public const string ButtonMediumWideRedOff = "Common_Button_05offButton_off";
            public const string ButtonMediumWideBlack = "Common_Button_07Button_07";
            public const string ButtonMediumMediumBlueOn = "Common_Button_11Button_on";
            public const string ButtonMediumMediumBlueOff = "Common_Button_11offButton_off";
            public const string ButtonMediumMediumRedOn = "Common_Button_14offButton_on";
            public const string ButtonMediumMediumRedOff = "Common_Button_14offButton_on";
            public const string ButtonMediumMediumBlack = "Common_Button_11Lock_Button";
            public const string ButtonMediumNarrowBlueOn = "Common_Button_12_on";
            public const string ButtonMediumNarrowBlueOff = "Common_Button_12_off";
            public const string ButtonMediumNarrowRedOn = "Common_Button_13_on";
            public const string ButtonMediumNarrowRedOff = "Common_Button_13_off";
            public const string ButtonMediumNarrowBlack = "Common_Button_13_lock";
            public const string ButtonMediumVeryNarrowBlueOn = "Common_Button_08Button_on";
            public const string ButtonMediumVeryNarrowBlueOff = "Common_Button_08offButton_off";
            public const string ButtonShortMediumBlueOn = "Common_Button_10Button_on";
            public const string ButtonShortMediumBlueOff = "Common_Button_10offButton_off";
        }

        /// <summary>
        /// Sprite names for a decorative divider: the ornament part and the line part.
        /// </summary>
        public class LineOrnament
        {
            public const string Ornament = "Common_line2_ornament";
            public const string Line = "Common_line2_Line";
        }

        /// <summary>
        /// Sprite names for the three states of the expedition (sortie) button: in progress,
        /// available and unavailable.
        /// </summary>
        public class Expedition
        {
            public const string ExpeditionNow = "sortiebutton_statedoing";
            public const string ExpeditionPossible = "sortiebutton_statepossible";
            public const string ExpeditionNotPossible = "sortiebutton_stateimpossible";
        }
    }
}

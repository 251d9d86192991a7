/*
 * Names the atlas sprites for the medium-height, narrow button. Blue and Red each have separate on
 * and off sprites, and any other color gets an empty name. A single disabled sprite is returned
 * regardless of color.
 */
using UnityEngine.U2D;

namespace Gemini
{
    /// <summary>
    /// 縦:中 横:狭のボタンコンポーネント
    /// </summary>
    public class MediumNarrowButton : ButtonBase
    {
        public override string GetOnSpriteName(ButtonColor color)
        {
            switch(color)
            {
                case ButtonColor.Blue: return "Common_Button_12_on";
                case ButtonColor.Red : return "Common_Button_13_on";
                default              : return string.Empty;
            }
        }

        public override string GetOffSpriteName(ButtonColor color)
        {
            switch(color)
            {
                case ButtonColor.Blue: return "Common_Button_12_off";
                case ButtonColor.Red : return "Common_Button_13_off";
                default              : return string.Empty;
            }
        }

        public override string GetDisabledSpriteName()
        {
            return "Common_Button_13_lock";
        }
    }
}

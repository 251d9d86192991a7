/*
 * Names the atlas sprites for the medium-height, wide button. Blue and Red each have separate on
 * and off sprites, and any other color gets an empty name. A single disabled sprite is returned
 * regardless of color.
 */
using UnityEngine.U2D;

namespace Gemini
{
    /// <summary>
    /// 縦:中 横:広のボタンコンポーネント
    /// </summary>
    public class MediumWideButton : ButtonBase
    {
        public override string GetOnSpriteName(ButtonColor color)
        {
            switch(color)
            {
                case ButtonColor.Blue: return "Common_Button_06Button_on";
                case ButtonColor.Red : return "Common_Button_05Button_on";
                default              : return string.Empty;
            }
        }

        public override string GetOffSpriteName(ButtonColor color)
        {
            switch(color)
            {
                case ButtonColor.Blue: return "Common_Button_06offButton_off";
                case ButtonColor.Red : return "Common_Button_05offButton_off";
                default              : return string.Empty;
            }
        }

        public override string GetDisabledSpriteName()
        {
            return "Common_Button_07Button_07";
        }
    }
}

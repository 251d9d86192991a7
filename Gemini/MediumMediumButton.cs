/*
 * Names the atlas sprites for the medium-by-medium button. Red uses one sprite name for both the
 * on and off states, so a red button shows no change when highlighted or pressed. Any color other
 * than Blue or Red gets an empty name, and one disabled sprite is shared by every color.
 */
using UnityEngine.U2D;

namespace Gemini
{
    /// <summary>
    /// 縦:中 横:中のボタンコンポーネント
    /// </summary>
    public class MediumMediumButton : ButtonBase
    {
        public override string GetOnSpriteName(ButtonColor color)
        {
            switch (color)
            {
                case ButtonColor.Blue: return "Common_Button_11Button_on";
                case ButtonColor.Red : return "Common_Button_14offButton_on";
                default              : return string.Empty;
            }
        }

        public override string GetOffSpriteName(ButtonColor color)
        {
            switch(color)
            {
                case ButtonColor.Blue: return "Common_Button_11offButton_off";
                case ButtonColor.Red : return "Common_Button_14offButton_on";
                default              : return string.Empty;
            }
        }

        public override string GetDisabledSpriteName()
        {
            return "Common_Button_11Lock_Button";
        }
    }
}

/*
 * Returns the same sprite names for every color, so the sprites do not vary by color. The disabled
 * sprite equals the off sprite, so a locked button looks the same as an idle one.
 */
using UnityEngine.U2D;

namespace Gemini
{
    /// <summary>
    /// 縦:短 横:中のボタンコンポーネント
    /// </summary>
    public class ShortMediumButton : ButtonBase
    {
        public override string GetOnSpriteName(ButtonColor color)
        {
            return "Common_Button_10Button_on";
        }

        public override string GetOffSpriteName(ButtonColor color)
        {
            return "Common_Button_10offButton_off";
        }

        public override string GetDisabledSpriteName()
        {
            return "Common_Button_10offButton_off";
        }
    }
}

/*
 * Chooses sprite names for a long button: red gets one on/off pair, every other color gets a
 * second pair, and the disabled state uses one sprite whatever the color.
 */
namespace Gemini
{
    public class BlueLongButton : ButtonBase
    {
        public override string GetOnSpriteName(ButtonColor buttonColor)
        {
            if (buttonColor == ButtonColor.Red)
            {
                return "Common_Button_05Button_on";
            }
            return "Common_Button_06Button_on";
        }

        public override string GetOffSpriteName(ButtonColor buttonColor)
        {
            if (buttonColor == ButtonColor.Red)
            {
                return "Common_Button_05offButton_off";
            }
            return "Common_Button_06offButton_off";
        }

        public override string GetDisabledSpriteName()
        {
            return "Common_Button_07Button_07";
        }
    }
}

/*
 * A button type whose on, off and disabled sprite lookups return an empty name for every color.
 */
namespace Gemini
{
    public class BlueMediumButton : ButtonBase
    {
        public override string GetOnSpriteName(ButtonColor buttonColor)
        {
            return "";
        }

        public override string GetOffSpriteName(ButtonColor buttonColor)
        {
            return "";
        }

        public override string GetDisabledSpriteName()
        {
            return "";
        }
    }
}

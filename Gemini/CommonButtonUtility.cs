/*
 * Recolors the Outline effects on buttons to match the button's color and enabled state.
 * SetInteractable sets the button's state and picks a red or blue outline when enabled and a dark
 * grey one when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public static class CommonButtonUtility
    {
        public enum ButtonColor
        {
            Red,
            Blue,
        }
        
        public static void SetOutlineColor(Button button, Color outlineColor)
        {
            if (button == null)
            {
                return;
            }

            // Changes the outlines on the button and its active children. A null button is
            // ignored.
            foreach (var outline in button.GetComponentsInChildren<Outline>())
            {
                outline.effectColor = outlineColor;
            }
        }


        public static Color RedButtonOutlineColor => new Color(0.5765f, 0.1059f, 0.2f);
        public static Color BlueButtonOutlineColor => new Color(0.016f, 0.075f, 0.212f);
        public static Color BlackButtonOutlineColor => new Color(0.216f, 0.216f, 0.216f);
    
        public static void SetInteractable(this Button button, ButtonColor buttonColor, bool interactable)
        {
            button.interactable = interactable;
            // Any color other than Red gets the blue outline when the button is enabled.
            SetOutlineColor(button, interactable ? buttonColor == ButtonColor.Red ? RedButtonOutlineColor : BlueButtonOutlineColor
                :  BlackButtonOutlineColor);
        }
    }
}

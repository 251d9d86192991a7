/*
 * Shows a number on a toggle label, with a font size of 16 when the toggle is on and 13 when it is
 * off.
 */
using Gemini.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class CommonNumberToggle : MonoBehaviour
    {
        [SerializeField] private Text numberText;

        public void SetNumber(int number)
        {
            numberText.text = number.ToString();
        }

        private void OnValueChanged(bool isOn)
        {
            numberText.fontSize = isOn?16:13;
        }
    }
}

/*
 * Adds a page number to an on/off button. Setting Number also writes it into the label, so the
 * shown text always matches the value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PagerButton : OnOffButton
    {
        [SerializeField] Text numberText;

        public int Number
        {
            get => _number;
            set
            {
                _number = value;
                numberText.text = _number.ToString();
            }
        }

        private int _number = 0;
    }
}

/*
 * Writes a given string into the description Text of an information dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class InfomationDialogContext : MonoBehaviour
    {
        [SerializeField] private Text descriptionText;

        public void SetDescription(string text)
        {
            descriptionText.text = text;
        }
    }
}

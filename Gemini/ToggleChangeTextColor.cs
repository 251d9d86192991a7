/*
 * Recolors a Text to _onColor or _offColor according to the bool it receives, which suits a
 * Toggle's value-changed event. Both colors default to white, so nothing changes visibly until
 * they are set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Toggleの切り替えに応じてテキストのColorを変える
    /// </summary>
    public class ToggleChangeTextColor : MonoBehaviour
    {
        [SerializeField] Text _textComponent = null;
        /// <summary>On表示の色</summary>
        [SerializeField] Color _onColor = Color.white;
        /// <summary>Off表示の色</summary>
        [SerializeField] Color _offColor = Color.white;
        public void OnToggleChanged(bool on)
        {
            if (on)
            {
                _textComponent.color = _onColor;
            }
            else
            {
                _textComponent.color = _offColor;
            }
        }
    }
}

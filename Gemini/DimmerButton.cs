/*
 * Relays OnClick to the OnClickDone callback and does nothing when no callback is assigned.
 */
using UnityEngine;

namespace Gemini
{
    public class DimmerButton : MonoBehaviour
    {
        public System.Action OnClickDone;

        public void OnClick()
        {
            this.OnClickDone?.Invoke();
        }
    }
}

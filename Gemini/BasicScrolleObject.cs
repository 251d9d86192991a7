/*
 * A scroller item that shows its text and sizes its RectTransform to the text's preferred width
 * and a fixed height of 25.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    class BasicScrolleObject : BaseScrolleObject
    {
        public override void Refresh(TextScroller.ScrolleObjectInfo info)
        {
            text.text = info.Text;
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(Width(), 25f);
        }
    }
}

/*
 * Adds objects to the content of the ScrollRect on the same GameObject. Each object gets a
 * LayoutElement that holds its current size, so a layout group on the content keeps that size.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Gemini
{
    public class CommonScrollViewVertical : MonoBehaviour
    {
        private ScrollRect scrollView;
        public ScrollRect ScrollView
        {
            get
            {
                // Looks up the ScrollRect on first use and caches it.
                if (scrollView == null)
                {
                    scrollView = GetComponent<ScrollRect>();
                }
                return scrollView;
            }
        }

        public void Add(GameObject inObj)
        {
            LayoutElement le = inObj.GetComponent<LayoutElement>();
            if (le == null) { le = inObj.AddComponent<LayoutElement>(); }
            RectTransform rectTransformActiveIcon = inObj.GetComponent<RectTransform>();
            // Preferred size is copied from sizeDelta, which equals the real size only when the
            // object's anchors don't stretch.
            le.preferredWidth = rectTransformActiveIcon.sizeDelta.x;
            le.preferredHeight = rectTransformActiveIcon.sizeDelta.y;
            // Passing false keeps the local position and scale instead of preserving the world
            // transform under the new parent.
            inObj.transform.SetParent(ScrollView.content, false);
        }
    }
}

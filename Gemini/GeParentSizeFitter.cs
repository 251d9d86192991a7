/*
 * Sizes a container RectTransform and its parent to a reference element's width, and stacks child
 * rects from the top-left so the container height is the sum of their heights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    public class GeParentSizeFitter:MonoBehaviour
    {
        private static readonly float BasePivotX = 0f;
        private static readonly float BasePivotY = 1f;
        private static readonly Vector2 BasePivot = new Vector2(BasePivotX, BasePivotY);
        
        private static readonly float AnchorX = 0f;
        private static readonly float AnchorY = 1f;
        private static readonly Vector2 Anchor = new Vector2(AnchorX, AnchorY);
        [SerializeField] private RectTransform parent;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform baseWidthRectTransform;

        public void ReSize()
        {
            // Keeps the current height, takes only the width from the reference, and gives the
            // parent the same size.
            var size = rectTransform.sizeDelta;
            size.x = baseWidthRectTransform.rect.width;
            rectTransform.sizeDelta = size;
            parent.sizeDelta = size;
        }

        /// <summary>
        /// Example: heights 40 and 60 give y offsets 0 and -40 and a parent height of 100; the width
        /// always comes from baseWidthRectTransform.
        /// </summary>
        public void SetObjects(List<RectTransform> objects)
        {
            var size = new Vector2(baseWidthRectTransform.rect.width, 0);
            var anchoredPosition = new Vector2(0, 0);

            foreach (var obj in objects)
            {
                // Anchoring and pivoting at the top-left makes anchoredPosition.y count downward
                // from the container's top edge. With both anchors on one point, sizeDelta.y is
                // the object's real height.
                obj.anchorMin = Anchor;
                obj.anchorMax = Anchor;
                obj.pivot = BasePivot;

                var height = obj.sizeDelta.y;
                // Passing false keeps the object's local layout values instead of preserving its
                // world position.
                obj.SetParent(rectTransform, false);
                obj.anchoredPosition = anchoredPosition;
                anchoredPosition.y -= height;
                size.y += height;
                // The container grows on each iteration, but the parent is resized only after the
                // loop; an empty list leaves height 0 with the reference width.
                rectTransform.sizeDelta = size;
            }

            parent.sizeDelta = size;
        }
    }
}

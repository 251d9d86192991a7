/*
 * Vertical layout group that collects its own child list during vertical layout, ignores size and
 * child-change notifications, and then sets its own height to its preferred height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class CommonVerticalLayout : VerticalLayoutGroup 
    {

        protected override void OnRectTransformDimensionsChange() { }

        protected override void OnTransformChildrenChanged() { }

        public override void SetLayoutVertical()
        {
            // The list is rebuilt before the base layout so that positions are computed from it.
            Rebuild();

            base.SetLayoutVertical();

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                LayoutUtility.GetPreferredSize(rectTransform, 1));
        }

        private void Rebuild()
        {
            // Adds every direct child in order, active or not, in place of the list the base class
            // built.
            rectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; ++i)
            {
                RectTransform rect = rectTransform.GetChild(i) as RectTransform;
                rectChildren.Add(rect);
            }
        }
    }
}

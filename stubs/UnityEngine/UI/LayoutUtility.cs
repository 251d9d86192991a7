// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        /// <summary>The largest preferred (or minimum) size the enabled layout elements on the rect give
        /// along an axis; 0 when none gives one.</summary>
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            float size = 0f;
            var elements = new List<ILayoutElement>();
            rect.GetComponents(elements);
            foreach (var element in elements)
            {
                if (element is Behaviour behaviour && !behaviour.isActiveAndEnabled) continue;
                size = Mathf.Max(size, axis == 0 ? element.minWidth : element.minHeight);
                size = Mathf.Max(size, axis == 0 ? element.preferredWidth : element.preferredHeight);
            }
            return size;
        }
    }
}

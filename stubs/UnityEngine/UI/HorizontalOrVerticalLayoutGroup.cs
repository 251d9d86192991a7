// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>Lines the children up along one axis with spacing between them; each child keeps its
    /// preferred size (or its own size when it has none).</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; SetDirty(); }
        }

        private static float ChildSize(RectTransform child, int axis)
        {
            float preferred = LayoutUtility.GetPreferredSize(child, axis);
            if (preferred > 0f) return preferred;
            Rect rect = child.rect;
            return axis == 0 ? rect.width : rect.height;
        }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            float total = combinedPadding;
            foreach (var child in rectChildren)
            {
                float size = ChildSize(child, axis);
                if (alongOtherAxis) total = Mathf.Max(size + combinedPadding, total);
                else total += size + m_Spacing;
            }
            if (!alongOtherAxis && rectChildren.Count > 0) total -= m_Spacing;
            // Min and preferred get the same total and flexible gets 0, so children are never
            // stretched into spare room, unlike Unity, which works out the three sizes apart and
            // by default makes children expand.
            SetLayoutInputForAxis(total, total, 0f, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            bool alongOtherAxis = isVertical ^ (axis == 1);
            if (alongOtherAxis)
            {
                foreach (var child in rectChildren)
                {
                    float size = ChildSize(child, axis);
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, size), size);
                }
                return;
            }
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            float pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - combinedPadding);
            foreach (var child in rectChildren)
            {
                float size = ChildSize(child, axis);
                SetChildAlongAxis(child, axis, pos, size);
                pos += size + m_Spacing;
            }
        }
    }
}

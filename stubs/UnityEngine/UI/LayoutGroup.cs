// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the layout groups: gathers the active child rects and places them. A group marked
    /// dirty (by a setting, or a change of its children or size) is laid out after the frame's LateUpdate,
    /// as Unity lays out before drawing.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        private static readonly List<LayoutGroup> s_Dirty = new List<LayoutGroup>();
        private static readonly List<LayoutGroup> s_Enabled = new List<LayoutGroup>();

        static LayoutGroup()
        {
            EngineLoop.LateUpdated += RebuildDirty;
        }

        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();

        [SerializeField]
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        protected DrivenRectTransformTracker m_Tracker;

        private Vector2 m_TotalMinSize = Vector2.zero;
        private Vector2 m_TotalPreferredSize = Vector2.zero;

        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        private int m_SeenChildCount = -1;
        private Vector2 m_SeenSize;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; SetDirty(); }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; SetDirty(); }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get { return m_RectChildren; }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            var rt = rectTransform;
            if (rt == null) return;
            for (int i = 0; i < rt.childCount; i++)
            {
                var child = rt.GetChild(i) as RectTransform;
                // Only inactive children are skipped, unlike Unity, which also leaves out children
                // whose LayoutElement sets ignoreLayout.
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                m_RectChildren.Add(child);
            }
            m_Tracker.Clear();
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth { get { return GetTotalMinSize(0); } }
        public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
        public virtual float minHeight { get { return GetTotalMinSize(1); } }
        public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }

        protected float GetTotalMinSize(int axis)
        {
            return axis == 0 ? m_TotalMinSize.x : m_TotalMinSize.y;
        }

        protected float GetTotalPreferredSize(int axis)
        {
            return axis == 0 ? m_TotalPreferredSize.x : m_TotalPreferredSize.y;
        }

        /// <summary>Where the children start along an axis: after the padding, shifted by the alignment's
        /// share of the space they leave free.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            Rect rect = rectTransform.rect;
            float availableSpace = axis == 0 ? rect.width : rect.height;
            float surplusSpace = availableSpace - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
        }

        /// <summary>
        /// totalFlexible is dropped, unlike Unity, which keeps it as the group's flexible size for
        /// the parent layout to read.
        /// </summary>
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0)
            {
                m_TotalMinSize.x = totalMin;
                m_TotalPreferredSize.x = totalPreferred;
            }
            else
            {
                m_TotalMinSize.y = totalMin;
                m_TotalPreferredSize.y = totalPreferred;
            }
        }

        /// <summary>Places a child at pos from the left (axis 0) or top (axis 1) edge with the given size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | (axis == 0
                ? DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX
                : DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY));
            Vector2 anchorMin = rect.anchorMin, anchorMax = rect.anchorMax, sizeDelta = rect.sizeDelta, position = rect.anchoredPosition;
            if (axis == 0)
            {
                anchorMin.x = anchorMax.x = 0f;
                sizeDelta.x = size;
                position.x = pos + size * rect.pivot.x;
            }
            else
            {
                anchorMin.y = anchorMax.y = 1f;
                sizeDelta.y = size;
                position.y = -pos - size * (1f - rect.pivot.y);
            }
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = position;
        }

        protected void SetDirty()
        {
            if (!IsActive() || s_Dirty.Contains(this)) return;
            s_Dirty.Add(this);
        }

        /// <summary>Lays the group out now: sizes first, then positions, horizontal before vertical.</summary>
        internal void Rebuild()
        {
            // Only this group's own methods run, unlike Unity's layout rebuild, which also
            // calculates nested layout elements, children first, and runs nested layout
            // controllers.
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }

        /// <summary>Unity tells a group when its children or its size change; here the group looks once a
        /// frame and passes what it sees to the same virtual methods.</summary>
        private void NoticeChanges()
        {
            var rt = rectTransform;
            if (rt == null) return;
            if (rt.childCount != m_SeenChildCount)
            {
                m_SeenChildCount = rt.childCount;
                OnTransformChildrenChanged();
            }
            Vector2 size = rt.rect.size;
            if (size != m_SeenSize)
            {
                m_SeenSize = size;
                OnRectTransformDimensionsChange();
            }
        }

        private static void RebuildDirty()
        {
            foreach (var group in s_Enabled.ToArray())
            {
                if (group != null) group.NoticeChanges();
            }
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var group in dirty)
            {
                if (group != null && group.IsActive()) group.Rebuild();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Enabled.Add(this);
            SetDirty();
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
            // Only the driven properties are released, unlike Unity, which also marks the layout
            // for rebuild here.
            m_Tracker.Clear();
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        protected override void OnTransformChildrenChanged()
        {
            SetDirty();
        }
    }
}

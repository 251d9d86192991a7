// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
// The rect is laid out as Unity's: anchors in the parent's rect, a pivot, an anchored position and a size delta;
// localPosition follows from them.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_AnchoredPosition;
        float m_LocalZ;

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; hasChanged = true; } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; hasChanged = true; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; hasChanged = true; } }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where the anchored position is measured from, in the parent's space.</summary>
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 anchor = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return pr.min + Vector2.Scale(pr.size, anchor);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            m_LocalZ = value.z;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        /// <summary>
        /// A null array, or one shorter than four, throws here (and in GetWorldCorners, which calls
        /// this). Unity logs an error and returns instead.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyLocalTo(Transform other)
        {
            base.CopyLocalTo(other);
            if (other is RectTransform rt)
            {
                rt.m_AnchorMin = m_AnchorMin;
                rt.m_AnchorMax = m_AnchorMax;
                rt.m_Pivot = m_Pivot;
                rt.m_SizeDelta = m_SizeDelta;
                rt.m_AnchoredPosition = m_AnchoredPosition;
                rt.m_LocalZ = m_LocalZ;
            }
        }
    }
}

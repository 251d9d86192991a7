// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Keeps its content and viewport. The normalized position is read from and written to the
    /// content's position against the viewport; a move invokes onValueChanged.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private RectTransform m_Viewport;

        [SerializeField]
        private Scrollbar m_VerticalScrollbar;

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>Where the content's rect starts along an axis, in the viewport's space (the content
        /// sits in the viewport, unscaled).</summary>
        private float ContentMin(int axis)
        {
            Vector3 position = m_Content.localPosition;
            Rect rect = m_Content.rect;
            return axis == 0 ? position.x + rect.xMin : position.y + rect.yMin;
        }

        private float Hidden(int axis, out float viewMin)
        {
            Rect view = viewRect.rect;
            Rect rect = m_Content.rect;
            viewMin = axis == 0 ? view.xMin : view.yMin;
            return axis == 0 ? rect.width - view.width : rect.height - view.height;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            float viewMin;
            float hidden = Hidden(axis, out viewMin);
            if (hidden <= 0f) return ContentMin(axis) < viewMin ? 1f : 0f;
            return (viewMin - ContentMin(axis)) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            float viewMin;
            float hidden = Hidden(axis, out viewMin);
            float offset = viewMin - value * hidden - ContentMin(axis);
            if (Mathf.Abs(offset) <= 0.01f) return;
            Move(axis == 0 ? new Vector2(offset, 0f) : new Vector2(0f, offset));
        }

        private void Move(Vector2 delta)
        {
            Vector3 position = m_Content.localPosition;
            position.x += delta.x;
            position.y += delta.y;
            m_Content.localPosition = position;
            // The vertical scrollbar is never updated, unlike Unity, which sets its value from
            // verticalNormalizedPosition.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        /// <summary>A drag moves the content by the pointer's movement along the axes that scroll.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || m_Content == null) return;
            // Moves by the pointer's screen delta with no limit, unlike Unity, which maps the
            // pointer into the viewport's local space and, with its default elastic movement,
            // pulls the content back inside the view.
            Move(new Vector2(m_Horizontal ? eventData.delta.x : 0f, m_Vertical ? eventData.delta.y : 0f));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}

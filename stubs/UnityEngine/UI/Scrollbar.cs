// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Keeps a value in [0, 1]; a change invokes onValueChanged.</summary>
    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetDirection(Direction direction, bool includeRectLayouts)
        {
            // includeRectLayouts is ignored and nothing is flipped, unlike Unity, which flips the
            // scrollbar's RectTransform to match the new direction when it is true.
            m_Direction = direction;
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp01(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }
    }
}

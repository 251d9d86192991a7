// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Keeps a value clamped to [0, maxValue]; a change invokes onValueChanged.</summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        protected float m_Value;

        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            // The lower bound is always 0 here, unlike Unity's Slider, whose minValue property
            // sets it.
            float newValue = Mathf.Clamp(input, 0f, m_MaxValue);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }
    }
}

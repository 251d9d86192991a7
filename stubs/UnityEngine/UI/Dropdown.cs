// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Keeps the options and the chosen index; a change invokes onValueChanged.</summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (m_Value == value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}

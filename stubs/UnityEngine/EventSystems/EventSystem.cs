// Stand-in for Unity's UI package (UnityEngine.EventSystems): plain behaviour, no input device is read.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>The current event system (the first enabled one) and its drag threshold; no input device is polled.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField]
        private int m_DragThreshold = 10;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}

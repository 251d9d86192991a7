// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        public void RemoveAllListeners() => m_Listeners.Clear();

        internal void Add(Delegate d)
        {
            if (d != null) m_Listeners.Add(d);
        }

        internal void Remove(Delegate d)
        {
            // Only the last matching copy of the delegate is removed in this stub, whereas Unity's
            // RemoveListener removes every runtime listener with the same target and method.
            int i = m_Listeners.LastIndexOf(d);
            if (i >= 0) m_Listeners.RemoveAt(i);
        }

        /// <summary>Calls every listener; one that throws is logged and the rest still run, as in Unity.</summary>
        internal void InvokeAll(Action<Delegate> call)
        {
            foreach (var d in m_Listeners.ToArray())
            {
                try
                {
                    call(d);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }
}

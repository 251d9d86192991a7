// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        // ---- lifecycle ----

        internal override void SyncState()
        {
            if (m_Destroyed || m_GameObject == null) return;
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                CallMessage("Awake");
                if (m_Destroyed) return;
                active = m_GameObject.activeInHierarchy;
            }
            bool shouldEnable = active && m_Enabled;
            if (shouldEnable && !m_OnEnableCalled)
            {
                m_OnEnableCalled = true;
                CallMessage("OnEnable");
            }
            else if (!shouldEnable && m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                CallMessage("OnDisable");
            }
            // Unity stops a script's coroutines when its GameObject goes inactive.
            if (!m_GameObject.activeInHierarchy && m_Coroutines.Count > 0) StopAllCoroutines();
        }

        internal override void OnTearDown()
        {
            if (m_OnEnableCalled)
            {
                m_OnEnableCalled = false;
                CallMessage("OnDisable");
            }
            StopAllCoroutines();
            CancelInvoke();
            if (m_Awoken) CallMessage("OnDestroy");
            EngineLoop.Unregister(this);
        }

        internal void RunStart()
        {
            m_Started = true;
            object r = CallMessage("Start");
            if (r is IEnumerator routine) StartCoroutine(routine);
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Finds a message method (Awake, Update, ...) by name, as Unity does: any access, declared on the script
        /// or a base class, without parameters or with one.</summary>
        internal static MethodInfo FindMessage(Type type, string name, bool withArgument = false)
        {
            lock (s_messages)
            {
                var key = (type, withArgument ? name + "/1" : name);
                if (s_messages.TryGetValue(key, out var m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == (withArgument ? 1 : 0) && !mi.IsGenericMethodDefinition) { m = mi; break; }
                s_messages[key] = m;
                return m;
            }
        }

        internal object CallMessage(string name)
        {
            var m = FindMessage(GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
                return null;
            }
        }

        internal bool InvokeMessage(string name, object value)
        {
            var m = value != null ? FindMessage(GetType(), name, true) : null;
            if (m == null)
            {
                m = FindMessage(GetType(), name);
                if (m == null) m = FindMessage(GetType(), name, true);
                if (m == null) return false;
            }
            try
            {
                m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
            }
            return true;
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            // Unity also logs this error and returns null here, so no coroutine is recorded and
            // nothing is scheduled for an inactive or disabled script.
            if (!isActiveAndEnabled)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            co.Step();
            if (!co.m_Done) EngineLoop.AddCoroutine(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = value != null ? FindMessage(GetType(), methodName, true) : FindMessage(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null);
            return StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            m_Coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var co in m_Coroutines.ToArray())
                if (co.m_Root == routine) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray()) co.Stop();
            m_Coroutines.Clear();
        }

        // ---- Invoke ----

        readonly List<EngineLoop.Invocation> m_Invokes = new List<EngineLoop.Invocation>();

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        /// <summary>
        /// A repeat rate of zero or less is accepted here, unlike Unity, which throws for a rate
        /// that small; Invoke depends on this by passing -1 to mean the call does not repeat.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var inv = new EngineLoop.Invocation(this, methodName, Time.time + time, repeatRate);
            m_Invokes.Add(inv);
            EngineLoop.AddInvocation(inv);
        }

        public void CancelInvoke()
        {
            foreach (var inv in m_Invokes) inv.Cancelled = true;
            m_Invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            foreach (var inv in m_Invokes.ToArray())
                if (inv.MethodName == methodName) { inv.Cancelled = true; m_Invokes.Remove(inv); }
        }

        internal void InvocationDone(EngineLoop.Invocation inv) => m_Invokes.Remove(inv);
    }
}

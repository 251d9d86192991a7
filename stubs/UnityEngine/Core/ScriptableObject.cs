// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        static readonly List<ScriptableObject> s_live = new List<ScriptableObject>();

        internal static List<ScriptableObject> AllLive()
        {
            lock (s_live) return s_live.FindAll(s => !s.m_Destroyed);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>A new instance, with Awake and OnEnable called as Unity does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Register();
            return so;
        }

        internal override void OnCloned() => Register();

        void Register()
        {
            lock (s_live) s_live.Add(this);
            Call("Awake");
            Call("OnEnable");
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Call("OnDisable");
            Call("OnDestroy");
            lock (s_live) s_live.Remove(this);
            m_Destroyed = true;
        }

        void Call(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(this, null);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, this);
                }
                return;
            }
        }
    }
}

// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        static readonly List<GameObject> s_live = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal int m_SceneHandle;

        public GameObject() : this(null) { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = string.IsNullOrEmpty(name) ? "New Game Object" : name;
            m_SceneHandle = SceneManager.ActiveSceneHandle;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            lock (s_live) s_live.Add(this);
            if (components != null)
                foreach (var t in components) AddComponent(t);
        }

        /// <summary>A GameObject that is an asset (a prefab), outside every scene: no lifecycle until instantiated.</summary>
        internal static GameObject NewAsset(string name)
        {
            var go = new GameObject(name);
            lock (s_live) s_live.Remove(go);
            go.m_IsAsset = true;
            return go;
        }

        internal bool m_IsAsset;

        internal static List<GameObject> AllLive()
        {
            lock (s_live) return new List<GameObject>(s_live);
        }

        internal List<Component> ComponentsSnapshot() => new List<Component>(m_Components);

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag settings.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is kept as the layer in this stub, unlike Unity, which refuses a layer outside 0
        /// to 31 and reports an error.
        /// </summary>
        public int layer { get; set; }

        public Scene scene => new Scene(m_DontDestroyOnLoad ? SceneManager.DontDestroyOnLoadHandle : m_SceneHandle);

        /// <summary>
        /// A tag that is not defined simply gives false in this stub, unlike Unity, which reports
        /// an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.parent;
                return p == null ? !m_IsAsset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            SyncHierarchy(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform) || componentType.IsSubclassOf(typeof(Transform)))
            {
                if (m_Transform.GetType() == componentType) return m_Transform;
                var rt = (Transform)Activator.CreateInstance(componentType, true);
                rt.m_GameObject = this;
                m_Transform.MoveStateTo(rt);
                m_Components[0] = rt;
                m_Transform = rt;
                return rt;
            }
            // Attributes on the component type are ignored in this stub, unlike Unity, which adds
            // the components named by [RequireComponent] and refuses a second copy of a
            // [DisallowMultipleComponent] type.
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.Register(mb);
            c.SyncState();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
            foreach (var child in m_Transform.ChildrenSnapshot())
                child.gameObject.CollectInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        // ---- messages ----

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var go in AllLive())
                {
                    if (go.m_Transform.parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    var t = go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in AllLive())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws when
            // the tag is not in the project's tag settings.
            foreach (var go in AllLive())
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            AllLive().FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();

        // ---- engine internals ----

        /// <summary>Brings every script under root in line with its object's state: Awake on first activation,
        /// OnEnable / OnDisable as it becomes active and enabled or stops being so.</summary>
        internal static void SyncHierarchy(GameObject root)
        {
            if (root == null) return;
            foreach (var c in root.ComponentsSnapshot())
                if (!c.m_Destroyed) c.SyncState();
            foreach (var child in root.m_Transform.ChildrenSnapshot())
                SyncHierarchy(child.gameObject);
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name);
            map[this] = clone;
            clone.tag = tag;
            clone.layer = layer;
            clone.m_ActiveSelf = m_ActiveSelf;
            if (m_Transform.GetType() != typeof(Transform)) clone.AddComponent(m_Transform.GetType());
            m_Transform.CopyLocalTo(clone.m_Transform);
            map[m_Transform] = clone.m_Transform;
            foreach (var c in m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = clone;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                clone.m_Components.Add(copy);
                if (copy is MonoBehaviour mb) EngineLoop.Register(mb);
                map[c] = copy;
            }
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                var childClone = child.gameObject.CloneHierarchy(map);
                childClone.m_Transform.SetParentRaw(clone.m_Transform);
            }
            return clone;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (var child in m_Transform.ChildrenSnapshot())
                child.gameObject.DestroyNow();
            bool wasActive = m_ActiveSelf;
            m_ActiveSelf = false;
            foreach (var c in ComponentsSnapshot()) c.SyncState();
            foreach (var c in ComponentsSnapshot())
                if (!(c is Transform)) c.DestroyNow();
            m_ActiveSelf = wasActive;
            m_Transform.SetParentRaw(null);
            m_Transform.m_Destroyed = true;
            lock (s_live) s_live.Remove(this);
            m_Destroyed = true;
        }

        internal void RemoveComponent(Component c) => m_Components.Remove(c);
    }
}

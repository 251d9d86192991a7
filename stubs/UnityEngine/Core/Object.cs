// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_nextId;
        int m_InstanceID = System.Threading.Interlocked.Increment(ref s_nextId);
        string m_Name;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name ?? "";
        internal virtual void SetName(string value) => m_Name = value;

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- destruction ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets flag is ignored and any object is torn down at once, unlike
        /// Unity, which refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        /// <summary>Tears the object down now (OnDisable/OnDestroy for scripts) and marks it destroyed.</summary>
        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            // For an object that is not a root, this stub marks its root to survive loading,
            // whereas Unity logs a warning that DontDestroyOnLoad only works for root GameObjects.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneObject(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneObject(original, parent, false, position, rotation);

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // Assets (ScriptableObject, Material, ...): a field-by-field copy.
                var copy = original.ShallowCopy();
                copy.m_Name = original.name + "(Clone)";
                copy.OnCloned();
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = sourceGo.CloneHierarchy(map);
            clone.m_Name = sourceGo.name + "(Clone)";
            // Fields are copied once every copy exists, so that references inside the hierarchy point at the copies.
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);

            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            GameObject.SyncHierarchy(clone);
            return map[original];
        }

        /// <summary>Called on a copy made by Instantiate, so that it can take its own copies of its state.</summary>
        internal virtual void OnCloned() { }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceID = System.Threading.Interlocked.Increment(ref s_nextId);
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            return copy;
        }

        static bool IsCoreType(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Instantiate copies: for the game's scripts, Unity's serialized fields (public or
        /// [SerializeField], not [NonSerialized]); for the stand-in's own components, all their state.</summary>
        static FieldInfo[] CopiedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (t.Assembly == typeof(Object).Assembly || IsSerialized(f)) list.Add(f);
                    }
                fields = list.ToArray();
                s_fields[type] = fields;
                return fields;
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in CopiedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            dst.OnCloned();
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || depth > 8) return value;
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)value) copy.Add(CopyValue(e, map, depth + 1));
                return copy;
            }
            if (type.IsValueType) return value;
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null
                && type.Assembly != typeof(object).Assembly)
            {
                var copy = Activator.CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in EnumerateObjects(type, includeInactive)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in EnumerateObjects(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }

        static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.AllLive())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.ComponentsSnapshot())
                {
                    if (!type.IsInstanceOfType(c)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    yield return c;
                }
            }
            foreach (var so in ScriptableObject.AllLive())
                if (type.IsInstanceOfType(so)) yield return so;
        }
    }
}

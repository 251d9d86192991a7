// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        internal List<Transform> ChildrenSnapshot() => new List<Transform>(m_Children);

        public bool hasChanged { get; set; }

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set { SetLocalPosition(value); hasChanged = true; }
        }

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;

        internal virtual void SetLocalPosition(Vector3 value) => m_LocalPosition = value;

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// This multiplies parent and local scales axis by axis and ignores rotation. Unity derives
        /// lossyScale from the world matrix, so under a rotated, non-uniformly scaled parent the
        /// two give different results.
        /// </summary>
        public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix =>
            m_Parent != null ? m_Parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale)
                             : Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + localPosition;
            return m_Parent != null ? m_Parent.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
            v = Quaternion.Inverse(m_LocalRotation) * (v - localPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (Transform t = parent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Cannot set the parent to a child of itself."); return; }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            GameObject.SyncHierarchy(m_GameObject);
        }

        /// <summary>Moves the transform under a new parent (last sibling) without touching its local values or scripts.</summary>
        internal void SetParentRaw(Transform parent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            if (parent != null && m_GameObject != null && parent.m_GameObject != null)
                m_GameObject.m_SceneHandle = parent.m_GameObject.m_SceneHandle;
            hasChanged = true;
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { current = current.m_Parent; if (current == null) return null; continue; }
                Transform found = null;
                foreach (var child in current.m_Children)
                    if (child.name == part) { found = child; break; }
                if (found == null) return null;
                current = found;
            }
            return current;
        }

        public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : SceneRoots().IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A transform with no parent is left where it is here. Unity reorders it among the
            // scene's root objects.
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        static List<Transform> SceneRoots()
        {
            var roots = new List<Transform>();
            foreach (var go in GameObject.AllLive())
                if (go.m_Transform.m_Parent == null) roots.Add(go.m_Transform);
            return roots;
        }

        public IEnumerator GetEnumerator() => ChildrenSnapshot().GetEnumerator();

        // ---- engine internals ----

        internal void MoveStateTo(Transform other)
        {
            other.m_Parent = m_Parent;
            CopyLocalTo(other);
            if (m_Parent != null)
            {
                int i = m_Parent.m_Children.IndexOf(this);
                m_Parent.m_Children[i] = other;
            }
            foreach (var child in m_Children)
            {
                child.m_Parent = other;
                other.m_Children.Add(child);
            }
            m_Children.Clear();
            m_Parent = null;
            m_Destroyed = true;
        }

        internal virtual void CopyLocalTo(Transform other)
        {
            other.SetLocalPosition(GetLocalPosition());
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
        }
    }

    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public partial class UnityException : System.Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}

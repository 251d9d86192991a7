// Stand-in for Unity's 2D physics: bodies and colliders keep what is set on them; there is no simulation, so
// a raycast hits nothing. Trigger contacts are found once a frame from the colliders' boxes (see Step).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public bool simulated { get; set; } = true;
    }

    public partial class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        /// <summary>World-space box around the collider's local shape.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 s = LocalSize;
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(s.x * scale.x), Mathf.Abs(s.y * scale.y), 0f));
            }
        }

        internal virtual Vector2 LocalSize => Vector2.zero;

    }

    public sealed partial class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public CapsuleDirection2D direction { get; set; }
        internal override Vector2 LocalSize => size;
    }

    public sealed partial class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override Vector2 LocalSize
        {
            get
            {
                if (points.Length == 0) return Vector2.zero;
                Vector2 min = points[0], max = points[0];
                foreach (var p in points) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
                return max - min;
            }
        }
    }

    public enum CapsuleDirection2D
    {
        Vertical = 0,
        Horizontal = 1,
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static partial class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> s_contacts = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>
        /// The physics step, before the scripts' Update: two active colliders of different objects,
        /// one of them on a simulated body, touch while their boxes overlap. Each side's scripts get
        /// OnTriggerEnter2D with the other when they start to touch and OnTriggerExit2D when they part.
        /// </summary>
        internal static void Step()
        {
            var colliders = Object.FindObjectsOfType<Collider2D>();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.isActiveAndEnabled || !b.isActiveAndEnabled || a.gameObject == b.gameObject || !(IsSimulated(a) || IsSimulated(b))) continue;
                    Bounds x = a.bounds, y = b.bounds;
                    if (x.min.x > y.max.x || y.min.x > x.max.x || x.min.y > y.max.y || y.min.y > x.max.y) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    touching.Add(pair);
                    if (!s_contacts.Contains(pair)) Send(pair, "OnTriggerEnter2D");
                }
            foreach (var pair in s_contacts)
                if (!touching.Contains(pair) && pair.Item1 != null && pair.Item2 != null) Send(pair, "OnTriggerExit2D");
            s_contacts = touching;
        }

        static bool IsSimulated(Collider2D collider)
        {
            var body = collider.GetComponentInParent<Rigidbody2D>();
            return body != null && body.simulated;
        }

        static void Send((Collider2D, Collider2D) pair, string message)
        {
            foreach (var script in pair.Item1.GetComponents<MonoBehaviour>()) if (pair.Item2 != null && script.isActiveAndEnabled) script.InvokeMessage(message, pair.Item2);
            foreach (var script in pair.Item2.GetComponents<MonoBehaviour>()) if (pair.Item1 != null && script.isActiveAndEnabled) script.InvokeMessage(message, pair.Item1);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
    }
}

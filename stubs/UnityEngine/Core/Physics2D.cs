// Stand-in for Unity's 2D physics: bodies and colliders keep what is set on them; there is no simulation, so
// a raycast hits nothing and no trigger message is sent.
namespace UnityEngine
{
    public sealed partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool simulated { get; set; } = true;
        public bool isKinematic { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector2 position) => this.position = position;
        public void AddForce(Vector2 force) => velocity += force / mass * Time.fixedDeltaTime;
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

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

        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public sealed partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    public sealed partial class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 LocalSize => new Vector2(radius * 2f, radius * 2f);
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
        public int pathCount => 1;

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
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static partial class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
        public static Collider2D OverlapPoint(Vector2 point) => null;
    }
}

// Stand-in for Unity's 3D colliders: a collider answers a raycast against its box (a mesh collider against its
// mesh's bounds); there is no physics world, so nothing else is hit.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                world.Encapsulate(transform.TransformPoint(local.max));
                return world;
            }
        }

        /// <summary>Casts the ray (world space) against the collider's box in its own space.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled) return false;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float scale = d.magnitude;
            if (scale <= 0f) return false;
            Bounds local = LocalBounds;
            if (!local.IntersectRay(new Ray(o, d), out float localDistance)) return false;
            Vector3 localPoint = o + d.normalized * localDistance;
            Vector3 point = transform.TransformPoint(localPoint);
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, point = point, distance = distance, normal = -ray.direction };
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.GetComponentInParent<Rigidbody>() : null;
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public static partial class Physics
    {
        /// <summary>Tries every enabled collider in the scene and returns the nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = default;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.Raycast(ray, out var h, maxDistance) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            return found;
        }
    }
}

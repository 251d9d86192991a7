// Stand-in for Unity's 3D colliders: a collider answers a raycast against its box (a mesh collider against its
// mesh's bounds); there is no physics world, so nothing else is hit.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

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

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
}

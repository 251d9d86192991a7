// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Keeps its projection settings and maps between screen, viewport and world points with
    /// them (orthographic or perspective); renders nothing.</summary>
    public class Camera : Behaviour
    {
        /// <summary>The vertical view angle of a perspective camera, in degrees (Unity's default).</summary>
        private const float FieldOfView = 60f;

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.isActiveAndEnabled) return camera;
                }
                return null;
            }
        }

        public float aspect
        {
            get
            {
                var size = ScreenSize();
                return size.y > 0f ? size.x / size.y : 1f;
            }
        }

        private Vector2 ScreenSize()
        {
            if (targetTexture != null) return new Vector2(targetTexture.width, targetTexture.height);
            return new Vector2(Screen.width, Screen.height);
        }

        /// <summary>Half the height of the view at a distance along the view direction.</summary>
        private float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var t = transform;
            float halfHeight = HalfHeight(position.z);
            float halfWidth = halfHeight * aspect;
            return t.position
                + t.right * ((position.x * 2f - 1f) * halfWidth)
                + t.up * ((position.y * 2f - 1f) * halfHeight)
                + t.forward * position.z;
        }

        private Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 offset = position - t.position;
            float z = Vector3.Dot(offset, t.forward);
            float halfHeight = HalfHeight(z);
            float halfWidth = halfHeight * aspect;
            float x = halfWidth != 0f ? Vector3.Dot(offset, t.right) / halfWidth : 0f;
            float y = halfHeight != 0f ? Vector3.Dot(offset, t.up) / halfHeight : 0f;
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var size = ScreenSize();
            return ViewportToWorldPoint(new Vector3(position.x / size.x, position.y / size.y, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var size = ScreenSize();
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * size.x, viewport.y * size.y, viewport.z);
        }

        /// <summary>The ray from the camera through a screen point: parallel to the view for an
        /// orthographic camera, from the camera's position for a perspective one.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var t = transform;
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), t.forward);
            Vector3 through = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(t.position, through - t.position);
        }
    }
}

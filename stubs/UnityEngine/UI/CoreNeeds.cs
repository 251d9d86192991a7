// Stand-in for Unity's UnityEngine core: core types the UI stand-in needs before the core has them
// (to be dropped where the core's own land).
namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Bounds bounds { get; set; }
    }

    public partial class Texture2D : Texture
    {
    }

    public partial class Material : Object
    {
    }

    public partial class AudioClip : Object
    {
        public float length { get; set; }
    }

    public partial struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public void Encapsulate(Vector3 point)
        {
            Vector3 min = Vector3.Min(center - size * 0.5f, point);
            Vector3 max = Vector3.Max(center + size * 0.5f, point);
            center = (min + max) * 0.5f;
            size = max - min;
        }
    }

    public partial struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}

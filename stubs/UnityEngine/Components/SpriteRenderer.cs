// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Keeps the sprite and tint; its bounds are the sprite's, placed and scaled with the object.</summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds local = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                Vector3 center = transform.TransformPoint(local.center);
                Vector3 size = Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
                return new Bounds(center, size);
            }
        }
    }
}

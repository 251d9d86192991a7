// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>A texture cameras and videos draw into; keeps its size, holds no pixels.</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public RenderBuffer colorBuffer
        {
            get { return new RenderBuffer(); }
        }

        public RenderBuffer depthBuffer
        {
            get { return new RenderBuffer(); }
        }
    }
}

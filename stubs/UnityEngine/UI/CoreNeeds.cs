// Stand-in for Unity's UnityEngine core: members of core types that the rendering stand-in needs.
namespace UnityEngine
{
    public partial class RenderTexture
    {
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

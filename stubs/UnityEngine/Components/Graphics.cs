// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Drawing calls: nothing is drawn.</summary>
    public static class Graphics
    {
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}

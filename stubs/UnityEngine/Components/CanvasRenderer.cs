// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>What a UI element needs to be drawn by a canvas; here it draws nothing.</summary>
    public class CanvasRenderer : Component
    {
    }
}

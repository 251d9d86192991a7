// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>3D text: keeps the string.</summary>
    public class TextMesh : Component
    {
        public string text { get; set; }
    }
}

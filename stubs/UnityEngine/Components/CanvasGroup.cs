// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Alpha and interaction for a branch of the UI: Selectables below a group with interactable
    /// off are not interactable.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

// Stand-in for Unity's UnityEngine.Rendering.SortingGroup: keeps the sorting layer and order set on it.
namespace UnityEngine.Rendering
{
    public sealed partial class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
    }
}

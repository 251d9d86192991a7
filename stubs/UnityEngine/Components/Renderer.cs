// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
namespace UnityEngine
{
    /// <summary>Keeps its materials and sorting; its bounds are its object's position (nothing has a size
    /// without a mesh to draw).</summary>
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }

        /// <summary>The renderer's own material (here the same object as the shared one).</summary>
        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }
}

/*
 * Draws a QuadMesh through Unity's MeshFilter and MeshRenderer, creating either component on first
 * access if the GameObject lacks it. The sprite, material and tint are serialized; the material is
 * copied per renderer, and the copy receives the tint and the sprite's texture. Start calls
 * Initialize with the serialized sprite, and Play swaps in the loops built from a QuadMeshLoopData
 * asset. The animation only advances when UpdateLoop is called, since no per-frame method here
 * does it.
 */
using UnityEngine;

namespace Gemini
{
    public class QuadMeshRenderer : MonoBehaviour
    {

        [SerializeField] private Sprite sprite;
        public Sprite Sprite { get { return sprite; } set { SetSprite(value); } }

        [SerializeField] private Material material;
        public Material Material { get { return material; } set { SetMaterial(value); } }

        [SerializeField] private Color color = Color.white;
        private Color Color
        {
            get { return color; }
            // Writes to the per-renderer material copy, so the tint of the source asset stays
            // untouched.
            set { MeshRenderer.sharedMaterial.color = color = value; }
        }

        public QuadMesh QuadMesh { get { return quadMesh; } }
        private QuadMesh quadMesh = new QuadMesh();

        private MeshFilter meshFilter;
        public MeshFilter MeshFilter
        {
            get
            {
                if (meshFilter == null)
                {
                    meshFilter = GetComponent<MeshFilter>();
                    if (meshFilter == null)
                    {
                        meshFilter = this.gameObject.AddComponent<MeshFilter>();
                    }
                    // Binds the quad's mesh as soon as the filter is found or created.
                    meshFilter.mesh = this.quadMesh.Mesh;
                }
                return meshFilter;
            }
        }

        private MeshRenderer meshRenderer;
        public MeshRenderer MeshRenderer
        {
            get
            {
                if (meshRenderer == null)
                {
                    meshRenderer = GetComponent<MeshRenderer>();
                    if (meshRenderer == null)
                    {
                        meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
                    }
                    // meshRenderer is assigned before this call, so the MeshRenderer access inside
                    // SetMaterial returns the cached component instead of re-entering this branch.
                    SetMaterial(material);
                }
                return meshRenderer;
            }
        }

        private void SetSprite(Sprite sprite)
        {
            this.quadMesh.Sprite = this.sprite = sprite;
            // Without a material the texture is not set here; SetMaterial applies it later when a
            // material arrives.
            if (sprite != null && MeshRenderer.sharedMaterial != null)
            {
                MeshRenderer.sharedMaterial.mainTexture = sprite.texture;
            }
        }

        private void SetMaterial(Material material)
        {
            this.material = material;
            if (material != null)
            {
                // Instantiate makes a copy, so color and texture changes affect only this
                // renderer; a null material leaves whatever material the renderer already has.
                MeshRenderer.sharedMaterial = Instantiate(material);
                MeshRenderer.sharedMaterial.color = color;
                if (sprite != null)
                {
                    MeshRenderer.sharedMaterial.mainTexture = sprite.texture;
                }
            }
        }

        public void Start()
        {
            Initialize(sprite);
        }

        public void Initialize(Sprite sprite)
        {
            SetSprite(sprite);
            MeshFilter.mesh = this.quadMesh.Mesh;
            this.quadMesh.UpdateMesh();
        }

        public void UpdateLoop(float deltaTime)
        {
            quadMesh.Update(deltaTime);
        }

        public void Play(QuadMeshLoopData loopData, float timeScale)
        {
            // Passing the asset already playing returns early, so its loops are not restarted and
            // the new timeScale is ignored.
            if (this.loopData == loopData)
            {
                return;
            }
            this.loopData = loopData;

            // Loops are cleared before the null check, so Play(null, ...) stops all loops.
            this.QuadMesh.ClearLoop();
            if (loopData != null)
            {
                this.QuadMesh.AddLoops(loopData.MakeLoops());
                this.QuadMesh.AddColorLoops(loopData.MakeColorLoops());
                this.QuadMesh.TimeScale = timeScale;

            }
        }
        private QuadMeshLoopData loopData;

    }
}

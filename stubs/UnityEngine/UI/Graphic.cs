// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the drawn UI elements. Keeps colour, material and raycast target; draws nothing.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        private RectTransform m_RectTransform;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>()); }
        }

        static Material s_DefaultMaterial;

        /// <summary>The material a graphic with none set is drawn with: the UI's default, one shared by all, as the engine's is.</summary>
        public virtual Material defaultMaterial
        {
            get { return s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
            }
        }

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        /// <summary>Nothing is drawn, so there is no mesh to rebuild.</summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        /// <summary>Fills the mesh the graphic is drawn with; nothing is drawn here, so it is left empty.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }

        /// <summary>Nothing is drawn, so the tween lands at once on the colour it would reach.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color c = m_Color;
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            color = c;
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }
}

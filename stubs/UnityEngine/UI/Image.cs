// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private bool m_PreserveAspect;

        [SerializeField]
        [Range(0, 1)]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; SetVerticesDirty(); }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; SetVerticesDirty(); }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        public override Texture mainTexture
        {
            get { return m_Sprite != null ? m_Sprite.texture : null; }
        }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Takes the sprite's rect size in pixels as it stands, unlike Unity, which divides it
            // by the image's pixelsPerUnit, so the two differ whenever that value is not 1.
            rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
            SetAllDirty();
        }
    }
}

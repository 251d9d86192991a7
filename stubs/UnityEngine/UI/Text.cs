// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>Keeps the string and its settings. Its preferred size is measured with one em per
    /// full-width character and half an em per ASCII character, as no font is loaded.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private float m_LineSpacing = 1f;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        [SerializeField]
        private bool m_BestFit;

        [SerializeField]
        private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                // Only the vertices are marked dirty here; Unity's Text also marks the layout
                // dirty when the text changes to a non-empty string.
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; SetAllDirty(); }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; SetAllDirty(); }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; SetAllDirty(); }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; SetVerticesDirty(); }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; SetAllDirty(); }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; SetAllDirty(); }
        }

        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (var line in Lines()) widest = Mathf.Max(widest, LineWidth(line));
                return widest;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                int lines = 0;
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                foreach (var line in Lines())
                {
                    float w = LineWidth(line);
                    lines += m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0f && w > width
                        ? Mathf.CeilToInt(w / width) : 1;
                }
                // Line height here is just font size times line spacing, and a long line wraps
                // into ceil(width / rect width) lines, unlike Unity, which measures with the font
                // and breaks at words.
                return lines == 0 ? 0f : m_FontSize + (lines - 1) * m_FontSize * m_LineSpacing;
            }
        }

        private string[] Lines()
        {
            return string.IsNullOrEmpty(m_Text) ? new string[0] : m_Text.Split('\n');
        }

        private float LineWidth(string line)
        {
            float em = 0f;
            foreach (char ch in line) em += ch < 0x80 ? 0.5f : 1f;
            return em * m_FontSize;
        }
    }
}

/*
 * Builds a block of flowing UI content from text lines, wrapped text boxes and images, positioned
 * by a ParagraphLayout inside this panel's RectTransform. The Add methods only queue Item objects;
 * no GameObject exists until DoLayout runs. DoLayout takes the panel width, destroys the objects
 * of the previous pass, lets each queued item in order create its Text or Image children and
 * reserve boxes in the shared layout, then moves each child to its box and sets the panel height.
 * Because the queue survives DoLayout, calling it again rebuilds everything, for example after the
 * width changes; Clear empties both the queue and the built objects.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Gemini
{
    public class FlowTextPanel : MonoBehaviour
    {
        [SerializeField] Font font;
        [SerializeField] Text textPrefab;

        /// <summary>
        /// Used for items added without a font size, and by images given neither width nor height,
        /// which take this as their height.
        /// </summary>
        [SerializeField] int defaultFontSize;
        [SerializeField] float lineSpacing;
        /// <summary>
        /// Lower bound for the panel height; when the laid-out content is shorter, anchorY decides
        /// where the content sits in the extra space.
        /// </summary>
        [SerializeField] float minHeight;

        [SerializeField] ParagraphLayout layout = new ParagraphLayout();
        
        [SerializeField] ParagraphLayout.AnchorX anchorX = ParagraphLayout.AnchorX.Center;
        /// <summary>
        /// anchorX is used only by the parameterless AddLineFeed; anchorY only places the content
        /// vertically when minHeight exceeds the layout height.
        /// </summary>
        [SerializeField] ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center;

        /// <summary>
        /// Queued content in the order added, kept across DoLayout calls so the layout can be
        /// rebuilt.
        /// </summary>
        private List<Item> items = new List<Item>();
        /// <summary>
        /// Objects created by the latest DoLayout, each paired with the layout box it must be moved
        /// to; ClearLayout destroys them.
        /// </summary>
        private List<ObjectBox> objectBoxes = new List<ObjectBox>();

        public float MinHeight
        {
            get => minHeight;
            set => minHeight = value;
        }

        public void Clear()
        {
            ClearLayout();
            items.Clear();
        }

        /// <summary>
        /// Removes only the built objects and the layout state, leaving the queue intact so
        /// DoLayout can recreate them.
        /// </summary>
        private void ClearLayout()
        {
            foreach( var objectBox in objectBoxes ) {
                Destroy(objectBox.obj);
            }
            objectBoxes.Clear();
            layout.Clear();
        }

        public void Add(FlowText text)
        {
            // The asset's default font size is in effect while its blocks are queued, so a block
            // font size of 0 resolves to the asset's default; both fields are restored afterwards
            // so later direct calls use the panel's own values.
            var savedLineSpacing = lineSpacing;
            var savedDefaultFontSize = defaultFontSize;
        
            lineSpacing = text.lineSpacing;
            defaultFontSize = text.defaultFontSize;

            foreach (var block in text.blocks) {
                switch (block.type) {
                case FlowText.BlockType.TextLine:
                 AddTextLine(block.text, block.fontSize, block.anchorY, block.alignment, block.color, block.outlines);
                    break;
                case FlowText.BlockType.TextBox:
                    AddTextBox(block.text, block.width, block.fontSize, block.anchorY, block.alignment, block.color);
                    break;
                case FlowText.BlockType.Image:
                    AddImage(block.sprite, block.width, block.height, block.anchorY, block.color);
                    break;
                case FlowText.BlockType.LineFeed:
                    AddLineFeed(block.anchorX);
                    break;
                }
            }
            lineSpacing = savedLineSpacing;
            defaultFontSize = savedDefaultFontSize;
        }

        public void AddTextLine(string text,
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center,
            TextAnchor alignment = TextAnchor.MiddleLeft, 
            Color? color = null)
        {
            if (text.Length == 0) return;
            // The default font size is resolved at this call, so changing defaultFontSize later
            // does not affect this queued line; the overload below does the same for a fontSize of
            // 0 or less.
            items.Add(new TextLineItem(text, defaultFontSize, anchorY, alignment, color));
        }

        public void AddTextLine(string text,
            int fontSize,
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center,
            TextAnchor alignment = TextAnchor.MiddleLeft, 
            Color? color = null, 
            OutLineData[] outlines = null)
        {
            if (text.Length == 0) return;
            items.Add(new TextLineItem(text, fontSize > 0 ? fontSize : defaultFontSize, anchorY, alignment, color, outlines));
        }

        public void AddTextBox(string text, float width,
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center,
            TextAnchor alignment = TextAnchor.MiddleLeft, 
            Color? color = null)
        {
            if (text.Length == 0) return;
            items.Add(new TextBoxItem(text, width, defaultFontSize, anchorY, alignment, color));
        }

        public void AddTextBox(string text, float width, int fontSize,
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center,
            TextAnchor alignment = TextAnchor.MiddleLeft,
            Color? color = null)
        {
            if (text.Length == 0) return;
            items.Add(new TextBoxItem(text, width, fontSize > 0 ? fontSize : defaultFontSize, anchorY, alignment, color));
        }

        public void AddImage(UnityEngine.Sprite sprite, float width, float height,
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center,
            Color? color = null)
        {
            if (sprite == null) return;
            items.Add(new ImageItem(sprite, width, height, anchorY, color));
        }

        public void AddLineFeed()
        {
            items.Add(new LineFeedItem(anchorX));
        }
        public void AddLineFeed(ParagraphLayout.AnchorX anchorX)
        {
            items.Add(new LineFeedItem(anchorX));
        }

        public void DoLayout()
        {
            var rectTransform = GetComponent<RectTransform>();
            // Text lines and boxes measure remaining space against this width, so it must be set
            // before items build their boxes.
            layout.width = rectTransform.rect.width;

            ClearLayout();

            // MakeObjectBoxes are iterators whose bodies run only as AddRange enumerates them, so
            // each item's layout calls happen in queue order, one item after another.
            foreach (var item in items) {
                objectBoxes.AddRange(item.MakeObjectBoxes(this));
            }

            layout.DoLayout();
            // contentY pushes the content down inside minHeight: Top leaves 0, Center takes half
            // the gap and Bottom all of it; with minHeight 100 and layout height 60, Center gives
            // 20.
            var contentY = 0f;
            if (minHeight > layout.height) {
                switch (anchorY) {
                case ParagraphLayout.AnchorY.Center:
                    contentY = (minHeight - layout.height) * 0.5f;
                    break;
                case ParagraphLayout.AnchorY.Bottom:
                    contentY = (minHeight - layout.height);
                    break;
                }
            }

            foreach (var objectBox in objectBoxes) {
                SetRect(objectBox.obj, objectBox.box.rect, contentY);
            }

            // The panel keeps its width and takes the larger of minHeight and the content height
            // as its height.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Mathf.Max(minHeight, layout.height));
        }

        /// <summary>
        /// Each box position is shifted down by the layout height plus contentY; with layout height
        /// 60 and contentY 20, a box at y = 0 ends up at y = -80 from the top-left anchor.
        /// </summary>
        void SetRect(GameObject obj, Rect rect, float contentY)
        {
            var rt = obj.GetComponent<RectTransform>();
            rt.anchoredPosition = rect.position - new Vector2(0, layout.height + contentY);
            rt.sizeDelta = rect.size;
        }

        /// <summary>
        /// Creates an Image child anchored and pivoted at the panel's top-left corner, so its
        /// anchoredPosition measures from that corner as SetRect expects; the scale is reset
        /// because SetParent keeps the world transform by default.
        /// </summary>
        private Image MakeImage(Sprite sprite, Color? color)
        {
            var imageObject = new GameObject("Image");
            imageObject.transform.SetParent(transform);
            var image = imageObject.AddComponent<Image>();
            image.sprite = sprite;
            if (color != null) {
                image.color = color.Value;
            }

            var rt = imageObject.GetComponent<RectTransform>();
            rt.localScale = Vector2.one;
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            return image;
        }

        /// <summary>
        /// Without textPrefab a bare Text is made from the serialized font and lineSpacing; with a
        /// prefab, the copy keeps the prefab's own settings and only font size, wrapping,
        /// alignment, text, optional color and outlines are overridden.
        /// </summary>
        private Text MakeText(string text,
            int fontSize,
            TextAnchor alignment, 
            Color? color,
            OutLineData[] outlines = null)
        {
            GameObject textObject = null;
            Text        result = null;

            if (textPrefab == null) {
                textObject = new GameObject("Text");
                textObject.transform.SetParent(transform);
                result = textObject.AddComponent<Text>();
                result.font = font;
                result.lineSpacing = this.lineSpacing;
            } else {
                textObject = Instantiate(textPrefab.gameObject, transform);
                result = textObject.GetComponent<Text>();
            }

            result.fontSize = fontSize;
            result.horizontalOverflow = HorizontalWrapMode.Wrap;
            result.alignment = alignment;
            result.text = text;
            if (color != null) {
                result.color = color.Value;
            }

            // A null outlines array keeps any Outline components the prefab has; a non-null one,
            // even an empty one, first removes them and then adds one Outline per entry.
            if (outlines != null) {
                foreach (var outline in textObject.GetComponentsInChildren<Outline>()) {
                    Destroy(outline);
                }
                foreach (var data in outlines) {
                    var outLine = textObject.AddComponent<Outline>();
                    outLine.effectColor = data.Color; 
                    outLine.effectDistance = data.EffectDistance;
                    outLine.gameObject.transform.SetParent(textObject.transform);
                }
            }

            var rt = textObject.GetComponent<RectTransform>();
            rt.localScale = Vector2.one;
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);

            return result;
        }

        /// <summary>
        /// Color and offset for one Outline effect that MakeText applies to a text line.
        /// </summary>
        public struct OutLineData
        {
            public Color Color;
            public Vector2 EffectDistance;

            public OutLineData(Color color, Vector2 effectDistance)
            {
                Color = color;
                EffectDistance = effectDistance;
            }
        }

        private class ObjectBox
        {
            public GameObject obj;
            public ParagraphLayout.Box box;

            public ObjectBox(GameObject obj, ParagraphLayout.Box box)
            {
                this.obj = obj;
                this.box = box;
            }
        }
        
        /// <summary>
        /// Implementations may change the shared layout by adding paragraphs and boxes, and yield
        /// the objects to be positioned once the layout is computed.
        /// </summary>
        private interface Item
        {
            IEnumerable<ObjectBox> MakeObjectBoxes(FlowTextPanel p);
        }

        private class LineFeedItem : Item
        {
            private ParagraphLayout.AnchorX anchorX;
            public LineFeedItem(ParagraphLayout.AnchorX anchorX)
            {
                this.anchorX = anchorX;
            }
            
            /// <summary>
            /// Yields no object; it only asks the layout for a new paragraph with its horizontal
            /// anchor.
            /// </summary>
            public IEnumerable<ObjectBox> MakeObjectBoxes(FlowTextPanel p)
            {
                p.layout.NewParagraph(this.anchorX);
                yield break;
            }
        }

        private class ImageItem : Item
        {
            private Sprite sprite;
            private float width;
            private float height;
            private ParagraphLayout.AnchorY anchorY;
            private Color? color;

            public ImageItem(Sprite sprite, float width, float height, ParagraphLayout.AnchorY anchorY, Color? color)
            {
                this.sprite = sprite;
                this.width = width;
                this.height = height;
                this.anchorY = anchorY;
                this.color = color;
            }
            public IEnumerable<ObjectBox> MakeObjectBoxes(FlowTextPanel p)
            {
                if (sprite == null) yield break;
                // With neither size given, the height falls back to the panel's default font size;
                // the field itself is overwritten, so later layouts keep that height.
                if (width <= 0f && height <= 0f ) {
                    height = p.defaultFontSize;
                }
                if(p.layout.GetSpaceInLastParagraph() < width) {
                    p.layout.NewParagraph();
                }
                // A missing dimension follows the sprite's aspect ratio: for a 200 × 100 sprite
                // with height 20 and width 0, w = 20 × 2 = 40; when both are positive they are
                // used as given.
                var w = width > 0 ? width : height * (sprite.textureRect.width / sprite.textureRect.height);
                var h = height > 0 ? height : width * (sprite.textureRect.height / sprite.textureRect.width);
                var image = p.MakeImage(sprite, color);
                var box = p.layout.AddBox(w, h, anchorY);
                yield return new ObjectBox(image.gameObject, box);
            }
        }

        private class TextBoxItem : Item
        {
            private string text;
            private float width;
            private int fontSize;
            private TextAnchor alignment;
            private ParagraphLayout.AnchorY anchorY;
            private Color? color;

            public TextBoxItem(string text, float width, int fontSize, ParagraphLayout.AnchorY anchorY, TextAnchor alignment, Color? color)
            {
                this.text = text;
                this.width = width;
                this.anchorY = anchorY;
                this.fontSize= fontSize;
                this.alignment = alignment;
                this.color = color;
            }

            public IEnumerable<ObjectBox> MakeObjectBoxes(FlowTextPanel p)
            {
                if (text.Length == 0) yield break;
                // A width of 0 or less fills the rest of the current paragraph; a positive width
                // that does not fit starts a new paragraph first.
                var pw = p.layout.GetSpaceInLastParagraph();
                var w = width;
                if (width <= 0) {
                    w = pw;
                } else if (pw < width) {
                    p.layout.NewParagraph();
                }
                var label = p.MakeText(this.text, this.fontSize, alignment, color);
                var rt = label.GetComponent<RectTransform>();
                // The width must be set before preferredHeight is read, because a wrapping Text
                // measures its height at its current width.
                rt.SetWidthDelta(w);
                rt.sizeDelta = new Vector2(w, label.preferredHeight);
                var box = p.layout.AddBox(rt.rect.width, rt.rect.height, anchorY);
                yield return new ObjectBox(label.gameObject, box);
            }
        }

        private class TextLineItem : Item
        {
            private string text;
            private int fontSize;
            private TextAnchor alignment;
            private ParagraphLayout.AnchorY anchorY;
            private Color? color;
            private OutLineData[] outLines;

            public TextLineItem(string text, int fontSize, ParagraphLayout.AnchorY anchorY, TextAnchor alignment,
                Color? color, OutLineData[] outLines = null)
            {
                this.text = text;
                this.anchorY = anchorY;
                this.fontSize = fontSize;
                this.alignment = alignment;
                this.color = color;
                this.outLines = outLines;
            }

            /// <summary>
            /// Splits the text into chunks that each fit the current paragraph, one Text object per
            /// chunk, and starts a new paragraph after each chunk that was cut short.
            /// </summary>
            public IEnumerable<ObjectBox> MakeObjectBoxes(FlowTextPanel p)
            {
                if (text.Length == 0) yield break;

                if (p.layout.GetSpaceInLastParagraph() <= 0f) {
                    p.layout.NewParagraph();
                }
                var line = text;
                while (line.Length > 0) {
                    var t = p.MakeText(line[0].ToString(), fontSize, alignment, color, outLines);
                    // Without wrapping, preferredWidth is the single-line width, which the loop
                    // below compares against the free space.
                    t.horizontalOverflow = HorizontalWrapMode.Overflow;
                    var begin = 1;
                    // A chunk grows one character at a time until it is wider than this or longer
                    // than 250 characters, then drops the last character; with 120 units of space
                    // the limit is 100, so with 30-unit characters "abcdef" gives "abc" (90) and
                    // then "def" on a new paragraph.
                    var width = p.layout.GetSpaceInLastParagraph() - 20f;
                    var br = false;
                    while (begin < line.Length) {
                        t.text += line[begin].ToString();
                        // A chunk always keeps at least its first character, even if that alone is
                        // wider than the space, and the 250 limit caps a chunk at 250 characters.
                        if (width < t.preferredWidth || t.text.Length > 250) {
                            t.text = line.Substring(0, begin);
                            br = true;
                            break;
                        }
                        begin++;
                    }
                    var box = p.layout.AddBox(t.preferredWidth, t.preferredHeight, anchorY);
                    yield return new ObjectBox(t.gameObject, box);
                    if (br) {
                        p.layout.NewParagraph();
                    }
                    // begin is the first character not yet placed; without a break it equals the
                    // length and the loop ends.
                    line = line.Substring(begin);
                }
            }
        }
    }
}

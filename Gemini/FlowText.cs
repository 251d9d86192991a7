/*
 * Records rich-text content as an ordered list of blocks in a ScriptableObject asset: single text
 * lines, fixed-width text boxes, images and line feeds, plus a default font size and line spacing.
 * Each Add method appends one block in call order and ignores empty text or a null sprite.
 * FlowTextPanel.Add replays the blocks in the same order into its layout, with this asset's
 * default font size and line spacing in effect while it does so.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/FlowText")]
    public class FlowText : ScriptableObject
    {
        /// <summary>
        /// One entry of the sequence, and which fields matter depends on type: text, fontSize,
        /// alignment, color and anchorY for text, outlines for text lines only, width for text
        /// boxes and images, sprite and height for images, and anchorX only for line feeds.
        /// </summary>
        [System.Serializable]
        public class Block
        {
            public BlockType type;
            public string text = "";
            public Sprite sprite;
            public float width;
            public float height;
            public ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Center;
            public TextAnchor alignment = TextAnchor.MiddleLeft;
            /// <summary>
            /// Zero means use a default: FlowTextPanel replaces a font size of 0 or less with its
            /// default, which during FlowTextPanel.Add is this asset's defaultFontSize.
            /// </summary>
            public int fontSize;
            public ParagraphLayout.AnchorX anchorX = ParagraphLayout.AnchorX.Center;
            public Color? color;
            public FlowTextPanel.OutLineData[] outlines;
        }

        public enum BlockType
        {
            TextLine, TextBox, Image, LineFeed
        }

        public int defaultFontSize = 12;
        public float lineSpacing = 0.5f;
        public List<Block> blocks = new List<Block>();
        
        public void AddTextLine(string text,
            int fontSize = 0, 
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Top,
            TextAnchor alignment = TextAnchor.MiddleLeft, 
            Color? color = null,
            int br = 0, ParagraphLayout.AnchorX brAnchorX = ParagraphLayout.AnchorX.Center, 
            FlowTextPanel.OutLineData[] outlines = null)
        {
            if (text.Length == 0) return;
            var block = new Block();
            block.type = BlockType.TextLine;
            block.text = text;
            block.fontSize = fontSize;
            block.anchorY = anchorY;
            block.alignment = alignment;
            block.color = color;
            block.outlines = outlines;
            blocks.Add(block);

            // br appends that many line feeds after the line, each aligned by brAnchorX; br = 2
            // adds two LineFeed blocks, and a br of 0 or less adds none.
            for( int i=0; i<br; ++i ) {
                AddLineFeed(brAnchorX);
            }
        }

        public void AddTextBox(string text,
            float width, 
            int fontSize,
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Top,
            TextAnchor alignment = TextAnchor.MiddleLeft,
            Color? color = null)
        {
            if (text.Length == 0) return;
            var block = new Block();
            block.type = BlockType.TextBox;
            block.text = text;
            block.fontSize = fontSize;
            block.width = width;
            block.anchorY = anchorY;
            block.alignment = alignment;
            block.color = color;
            blocks.Add(block);

        }

        /// <summary>
        /// A width or height of 0 or less is resolved at layout time by FlowTextPanel from the
        /// sprite's aspect ratio.
        /// </summary>
        public void AddImage(UnityEngine.Sprite sprite, float width, float height, 
            ParagraphLayout.AnchorY anchorY = ParagraphLayout.AnchorY.Top, 
            Color? color = null)
        {
            if (sprite == null) return;
            var block = new Block();
            block.type = BlockType.Image;
            block.sprite = sprite;
            block.width = width;
            block.height = height;
            block.anchorY = anchorY;
            block.color = color;
            blocks.Add(block);
        }

        public void AddLineFeed(ParagraphLayout.AnchorX anchorX = ParagraphLayout.AnchorX.Center)
        {
            var block = new Block();
            block.type = BlockType.LineFeed;
            block.anchorX = anchorX;
            blocks.Add(block);
        }
    }
}

/*
 * Lays out boxes in rows called paragraphs inside a fixed-width area. Callers open paragraphs with
 * NewParagraph, add sized boxes with AddBox, may query the remaining width with
 * GetSpaceInLastParagraph, and then call DoLayout. DoLayout places each paragraph horizontally by
 * its AnchorX and aligns each box vertically within its row by AnchorY. It then sets height from
 * the total content, so every rect ends up measured upward from the bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
	[Serializable]
	public class ParagraphLayout
	{
		public float width = 100f;
		public float height = 100f;
		public float marginLeft = 10f;
		public float marginRight = 10f;
		public float marginTop = 10f;
		public float marginBottom = 10f;
		public float paddingX = 10f;
		public float paddingY = 25f;
		public float minLineHeight;

		public AnchorX defaultAnchorX;
		public List<Paragraph> paragraphs = new List<Paragraph>();

		public enum AnchorX
		{
			Left,
			Center,
			Right
		}

		public enum AnchorY
		{
			Bottom,
			Center,
			Top
		}

		public class Box
		{
			public AnchorY anchorY;
			public Rect rect;

			public Box(float width, float height, AnchorY anchorY)
			{
				rect = new Rect(0f, 0f, width, height);
				this.anchorY = anchorY;
			}
		}

		public class Paragraph
		{
			public AnchorX anchorX;
			public List<Box> boxes = new List<Box>();

			public Paragraph(AnchorX anchorX)
			{
				this.anchorX = anchorX;
			}

			public float Width(float paddingX)
			{
				if (boxes.Count == 0)
					return 0f;

				// Gaps go only between boxes: widths 20, 30 and 40 with paddingX 10 give 90 + 10*2
				// = 110.
				return boxes.Sum(b => b.rect.width) + paddingX * Mathf.Max(0, boxes.Count - 1);
			}

			public float Height(float minHeight)
			{
				if (boxes.Count == 0)
					return 0f;

				// Row height is the tallest box, raised to minHeight when smaller.
				return Mathf.Max(minHeight, boxes.Max(b => b.rect.height));
			}
		}

		public void Clear()
		{
			paragraphs.Clear();
		}

		public void NewParagraph()
		{
			// A new paragraph inherits the previous paragraph's anchor; defaultAnchorX applies
			// only to the first one.
			var anchorX = paragraphs.Count > 0 ? paragraphs.Last().anchorX : defaultAnchorX;
			paragraphs.Add(new Paragraph(anchorX));
		}

		public void NewParagraph(AnchorX anchorX)
		{
			paragraphs.Add(new Paragraph(anchorX));
		}

		public Box AddBox(float width, float height, AnchorY anchorY)
		{
			if (paragraphs.Count == 0)
				NewParagraph();

			var box = new Box(width, height, anchorY);
			paragraphs.Last().boxes.Add(box);
			return box;
		}

		public float GetSpaceInLastParagraph()
		{
			if (paragraphs.Count == 0)
				return 0f;

			// This is negative when the last paragraph already exceeds the inner width.
			return this.width - this.marginLeft - this.marginRight - paragraphs.Last().Width(paddingX);
		}

		public AnchorX LastParagraphAnchor()
		{
			if (paragraphs.Count == 0)
				return AnchorX.Left;

			return paragraphs.Last().anchorX;
		}

		public void DoLayout()
		{
			// y walks downward from -marginTop, and each rect.y holds the box's top edge with y
			// increasing upward.
			var y = -marginTop;
			foreach (var p in paragraphs)
			{
				var paragraphWidth = p.Width(paddingX);
				var paragraphHeight = p.Height(minLineHeight);

				var x = marginLeft;
				// With width 100, both margins 10 and a paragraph width of 50, Center gives x = 10
				// + (80 - 50) * 0.5 = 25 and Right gives x = 10 + 30 = 40.
				if (p.anchorX == AnchorX.Center)
					x += (width - marginLeft - marginRight - paragraphWidth) * 0.5f;
				else if (p.anchorX == AnchorX.Right)
					x += width - marginLeft - marginRight - paragraphWidth;

				foreach (var b in p.boxes)
				{
					b.rect.x = x;
					b.rect.y = y;

					if (b.anchorY == AnchorY.Center)
						b.rect.y -= (paragraphHeight - b.rect.height) * 0.5f;
					else if (b.anchorY == AnchorY.Bottom)
						b.rect.y -= paragraphHeight - b.rect.height;

					x += b.rect.width + paddingX;
				}
				// paddingY separates paragraphs but is not added after the last one.
				y -= paragraphHeight + (p != paragraphs.Last() ? paddingY : 0f);
			}

			// y is now minus the content extent, so with marginTop 10, one 30-high row and
			// marginBottom 10, y = -40 and height = 50. The shift then moves a Top-anchored box
			// from -10 to rect.y 40.
			this.height = marginBottom - y;
			foreach (var p in paragraphs)
			{
				foreach (var b in p.boxes)
					b.rect.y += height;
			}
		}
	}
}

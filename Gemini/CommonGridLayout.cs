/*
 * Lays out a grid using only the directly active children, then resizes its own height to fit the
 * rows. The size-change and child-change hooks are left empty, so placement happens only when the
 * layout system calls SetLayoutVertical. That call refills the child list through Rebuild,
 * positions every cell, and sets the content height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class CommonGridLayout : GridLayoutGroup
    {
        /// <summary>
        /// Left empty so that dimension changes do not trigger the base class relayout.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
        }

        /// <summary>
        /// Left empty so that adding or removing children does not trigger the base relayout.
        /// </summary>
        protected override void OnTransformChildrenChanged()
        {
        }

        public override void SetLayoutVertical()
        {
            // Must come first, because SetCellsAlongAxis works only on the rectChildren list this
            // refills.
            Rebuild();
            SetCellsAlongAxis();
        }

        /// <summary>
        /// Returns the live list the layout uses, not a copy.
        /// </summary>
        public List<RectTransform> GetRectChildren()
        {
            return rectChildren;
        }

        public void SetCellsAlongAxis()
        {
            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;

            int cellCountX = 1;
            int cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;

                // The 0.001 keeps float error from pushing an exact division up a step, e.g. 12
                // children in 4 columns give 3 rows and 13 give 4.
                cellCountY = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;

                cellCountX = Mathf.CeilToInt(rectChildren.Count / (float)cellCountY - 0.001f);
            }
            else
            {
                if (cellSize.x + spacing.x <= 0)
                {
                    // A zero or negative step means there is no limit on cells along that axis.
                    cellCountX = int.MaxValue;
                }
                else
                {
                    // Adding one spacing covers the one-fewer gaps between cells, e.g. width 500,
                    // no padding, cell 100, spacing 10: floor(510.001 / 110) = 4 columns.
                    cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                }

                if (cellSize.y + spacing.y <= 0)
                {
                    cellCountY = int.MaxValue;
                }
                else
                {
                    cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
                }
            }

            // In the start corner order, an odd value means a right-hand start and a value of 2 or
            // more means a bottom start.
            int cornerX = (int)startCorner % 2;
            int cornerY = (int)startCorner / 2;

            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, rectChildren.Count);
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
            }

            Vector2 requiredSpace = new Vector2(
                actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
                actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
            );
            Vector2 startOffset = new Vector2(
                GetStartOffset(0, requiredSpace.x),
                GetStartOffset(1, requiredSpace.y)
            );

            var offset = 0;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                offset++;
                int positionX;
                int positionY;
                if (startAxis == Axis.Horizontal)
                {
                    positionX = i % cellsPerMainAxis;
                    positionY = i / cellsPerMainAxis;
                }
                else
                {
                    positionX = i / cellsPerMainAxis;
                    positionY = i % cellsPerMainAxis;
                }

                // Mirrors grid positions when the layout starts from the right or the bottom.
                if (cornerX == 1)
                    positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1)
                    positionY = actualCellCountY - 1 - positionY;

                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + (cellSize[0] + spacing[0]) * positionX, cellSize[0]);
                SetChildAlongAxis(rectChildren[i], 1, startOffset.y + (cellSize[1] + spacing[1]) * positionY, cellSize[1]);
            }
            // offset ends equal to the child count, so this is a ceiling division, e.g. 7 children
            // with 3 per line give 2, plus 1 for the remainder, so 3.
            var row = offset / cellsPerMainAxis;
            row = row + (offset % cellsPerMainAxis == 0 ? 0 : 1);

            // Includes one spacing per row, e.g. padding 10 + 10, spacing 10, cell 100 and 3 rows
            // give 20 + 3 × 110 = 350.
            var contentHeight = padding.top + padding.bottom + row * (spacing.y + cellSize.y);
            
            rectTransform.SetHeightDelta(contentHeight);
        }
        
        public void Rebuild()
        {
            rectChildren.Clear();

            for (var i = 0; i < rectTransform.childCount; i++)
            {
                var rect = rectTransform.GetChild(i) as RectTransform;
                // Collects only children whose own activeSelf is true, so children switched off
                // directly do not take a cell.
                if (rect.gameObject.activeSelf)
                {
                    rectChildren.Add(rect);
                }
            }
        }
    }
}

// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
namespace UnityEngine.UI
{
    /// <summary>Places the children in a grid of equal cells, row by row or column by column from a corner.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }

        public enum Axis { Horizontal = 0, Vertical = 1 }

        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField]
        protected Corner m_StartCorner = Corner.UpperLeft;

        [SerializeField]
        protected Axis m_StartAxis = Axis.Horizontal;

        [SerializeField]
        protected Vector2 m_CellSize = new Vector2(100, 100);

        [SerializeField]
        protected Vector2 m_Spacing = Vector2.zero;

        [SerializeField]
        protected Constraint m_Constraint = Constraint.Flexible;

        [SerializeField]
        protected int m_ConstraintCount = 2;

        /// <summary>
        /// These setters mark the layout dirty even when the value is unchanged, while Unity's
        /// GridLayoutGroup stores the value and marks the layout dirty only when the value changes.
        /// </summary>
        public Corner startCorner
        {
            get { return m_StartCorner; }
            set { m_StartCorner = value; SetDirty(); }
        }

        public Axis startAxis
        {
            get { return m_StartAxis; }
            set { m_StartAxis = value; SetDirty(); }
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; SetDirty(); }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; SetDirty(); }
        }

        public Constraint constraint
        {
            get { return m_Constraint; }
            set { m_Constraint = value; SetDirty(); }
        }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); }
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int minColumns, preferredColumns;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minColumns = preferredColumns = m_ConstraintCount;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                minColumns = preferredColumns = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            }
            else
            {
                minColumns = 1;
                preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
            }
            SetLayoutInputForAxis(
                padding.horizontal + (m_CellSize.x + m_Spacing.x) * minColumns - m_Spacing.x,
                padding.horizontal + (m_CellSize.x + m_Spacing.x) * preferredColumns - m_Spacing.x,
                -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int minRows;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                minRows = m_ConstraintCount;
            }
            else
            {
                float width = rectTransform.rect.width;
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                minRows = Mathf.CeilToInt(rectChildren.Count / (float)cellCountX);
            }
            float minSpace = padding.vertical + (m_CellSize.y + m_Spacing.y) * minRows - m_Spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            if (axis == 0)
            {
                // The sizes are set on the horizontal pass, the positions on the vertical one.
                foreach (var rect in rectChildren)
                {
                    m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);
                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = m_CellSize;
                }
                return;
            }

            Rect own = rectTransform.rect;
            int count = rectChildren.Count;
            int cellCountX, cellCountY;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                cellCountY = count > cellCountX ? count / cellCountX + (count % cellCountX > 0 ? 1 : 0) : 1;
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                cellCountX = count > cellCountY ? count / cellCountY + (count % cellCountY > 0 ? 1 : 0) : 1;
            }
            else
            {
                cellCountX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((own.width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellCountY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((own.height - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }

            int cornerX = (int)m_StartCorner % 2;
            int cornerY = (int)m_StartCorner / 2;
            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (m_StartAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, count);
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(count / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, count);
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(count / (float)cellsPerMainAxis));
            }

            float startX = GetStartOffset(0, actualCellCountX * m_CellSize.x + (actualCellCountX - 1) * m_Spacing.x);
            float startY = GetStartOffset(1, actualCellCountY * m_CellSize.y + (actualCellCountY - 1) * m_Spacing.y);
            for (int i = 0; i < count; i++)
            {
                int positionX = m_StartAxis == Axis.Horizontal ? i % cellsPerMainAxis : i / cellsPerMainAxis;
                int positionY = m_StartAxis == Axis.Horizontal ? i / cellsPerMainAxis : i % cellsPerMainAxis;
                if (cornerX == 1) positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1) positionY = actualCellCountY - 1 - positionY;
                SetChildAlongAxis(rectChildren[i], 0, startX + (m_CellSize.x + m_Spacing.x) * positionX, m_CellSize.x);
                SetChildAlongAxis(rectChildren[i], 1, startY + (m_CellSize.y + m_Spacing.y) * positionY, m_CellSize.y);
            }
        }
    }
}

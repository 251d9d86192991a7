/*
 * Lays out a grid in which, at runtime, only items whose cells overlap a viewport get a
 * RectTransform, and cells are recycled as the content moves. SetDataSource copies the items and
 * parks the current cells. Each layout pass computes every item's grid slot, binds each visible
 * item to a cached, pooled or newly instantiated cell, and returns off-screen cells to the pool.
 * Update ties these together: a change in position marks the layout dirty, parked cells are
 * hidden, and queued bindings are activated and passed to the update callback with their item
 * index. Outside play mode the existing children are laid out like a normal grid. In both modes
 * the content can resize itself to the grid's preferred size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class WrapGridLayoutGroup : GridLayoutGroup, ILayoutSelfController
    {
        /// <summary>
        /// Flags for which axes the group resizes its own RectTransform to the preferred size; Both
        /// sets both bits.
        /// </summary>
        public enum ContentSizeFitTypeEnum
        {
            None = 0,
            Horizontal = 1 << 0,
            Vertical = 1 << 1,
            Both = Horizontal | Vertical
        }

        public Vector2 CellSize { get { return cellSize; } set { cellSize = value; } }
        public Vector2 SpaceSize { get { return spacing; } set{ spacing = value; } }
        public RectTransform CellPrefab { set { _cellPrefab = value; } }

        /// <summary>
        /// Minimum number of cells the pool holds after SetDataSource; any that are missing are
        /// instantiated inactive up front.
        /// </summary>
        [SerializeField]
        private int _bufferCount = 10;
        /// <summary>
        /// Area whose overlap with a cell decides whether that item gets an active cell.
        /// </summary>
        [SerializeField]
        private RectTransform _viewport;
        [SerializeField]
        private RectTransform _cellPrefab;
        [SerializeField]
        private ContentSizeFitTypeEnum _contentSizeFit = ContentSizeFitTypeEnum.Both;

        /// <summary>
        /// Called with the item, its cell and the item's index in _data whenever a cell is bound to
        /// a new item or refreshed on request.
        /// </summary>
        private Action<object, RectTransform, int> _onUpdateCellCallback;

        /// <summary>
        /// Internal copy of the source list, so later changes to the caller's list do not shift
        /// indices until SetDataSource is called again.
        /// </summary>
        private ArrayList _data = new ArrayList();

        /// <summary>
        /// Item-to-cell map for shown cells; keys use the items' own equality, so each item maps to
        /// one cell.
        /// </summary>
        private Dictionary<object, RectTransform> _activatingCells = new Dictionary<object, RectTransform>();
        /// <summary>
        /// Hidden cells that still hold an item's content, so scrolling back to that item reuses
        /// its cell without a callback.
        /// </summary>
        private Dictionary<object, RectTransform> _inactiveCellsIndex = new Dictionary<object, RectTransform>();

        /// <summary>
        /// Hidden cells in reuse order, where the first node is taken when a visible item has no
        /// cell; a null Data marks a blank cell that was never bound.
        /// </summary>
        private LinkedList<DataCellPair> _inactiveCellsPool = new LinkedList<DataCellPair>();
        /// <summary>
        /// Bindings made during layout; their activation and callback wait for the next Update.
        /// </summary>
        private Queue<DataCellPair> _toUpdateDataCell = new Queue<DataCellPair>();

        /// <summary>
        /// Last world position of the content, used to notice scrolling.
        /// </summary>
        private Vector3 _previousContentPosition;

        private void Update()
        {
            // Cell recycling runs only in play mode; in the editor the layout works on the real
            // children.
            if (!Application.isPlaying)
            {
                return;
            }

            // refresh viewport.
            if (transform.position != _previousContentPosition)
            {
                // A move changes which cells overlap the viewport, so the layout pass that binds
                // and releases cells must run again.
                _previousContentPosition = transform.position;
                SetDirty();
            }

            // deactivate ui objects are already inactive
            foreach (var cached in _inactiveCellsIndex)
            {
                // Cells released by the layout pass are hidden here rather than there, so they
                // stay visible until this Update runs.
                if (cached.Value.gameObject.activeSelf)
                {
                    cached.Value.gameObject.SetActive(false);
                }
            }

            // update cells
            while (_toUpdateDataCell.Count > 0)
            {
                // The index is looked up with IndexOf at this point, so it reflects the item's
                // position in the current _data rather than when it was queued.
                var dataCellPair = _toUpdateDataCell.Dequeue();
                dataCellPair.Cell.gameObject.SetActive(true);  // must be placed before callback processing
                _onUpdateCellCallback?.Invoke(dataCellPair.Data, dataCellPair.Cell, _data.IndexOf(dataCellPair.Data));
            }
        }

        public void SetDataSource(IList data, Action<object, RectTransform, int> onUpdateCell)
        {
            // The callback is replaced before layout so that the queued bindings of the next
            // Update use it.
            _onUpdateCellCallback = onUpdateCell;

            _data.Clear();
            if (data != null)
            {
                // Items are copied by reference into the internal list; a null list leaves it
                // empty.
                _data.AddRange(data);
            }

            // inactivate all currently activated cells
            foreach (var activated in _activatingCells)
            {
                // Old cells keep their items as cache keys, so an item also present in the new
                // list can take its cell back without a callback; AddFirst makes the others the
                // first to be reused.
                _inactiveCellsIndex.Add(activated.Key, activated.Value);
                _inactiveCellsPool.AddFirst(new DataCellPair(activated.Key, activated.Value));
            }
            _activatingCells.Clear();

            // predict cell creations
            for (int i = _inactiveCellsPool.Count; i < _bufferCount; i++)
            {
                // Tops the pool up to _bufferCount, counting parked cells; for example, 4 parked
                // cells and a buffer of 10 create 6 blank cells.
                var newCell = Instantiate(_cellPrefab, transform);
                newCell.gameObject.SetActive(false);
                _inactiveCellsPool.AddLast(new DataCellPair(null, newCell));
            }

            // Only marks the layout for rebuild; the layout pass decides which items become
            // visible.
            SetDirty();
        }

        public void Clear()
        {
            _data.Clear();

            foreach (var activated in _activatingCells)
            {
                _inactiveCellsIndex.Add(activated.Key, activated.Value);
                _inactiveCellsPool.AddFirst(new DataCellPair(activated.Key, activated.Value));
                // Unlike SetDataSource, this hides cells at once and creates no blank cells.
                activated.Value.gameObject.SetActive(false);
            }

            _activatingCells.Clear();
            // With the callback cleared, bindings still queued for the next Update activate their
            // cells without a callback call.
            _onUpdateCellCallback = null;

            SetDirty();
        }

        public bool IsVisible(object data)
        {
            // True for items holding an active cell after the last layout pass, including ones
            // still queued for their first callback.
            return _activatingCells.ContainsKey(data);
        }

        /// <summary>
        /// Search view data and update with index.
        /// </summary>
        /// <param name="data"></param>
        public void UpdateCellByData(object data)
        {
            // Goes through IndexOf, so the index passed on is the item's first position in _data.
            var index = _data.IndexOf(data);
            UpdateCellByIndex(index);
        }

        /// <summary>
        /// Update with index directly.
        /// </summary>
        /// <param name="index"></param>
        public void UpdateCellByIndex(int index)
        {
            var data = _data[index];
            RectTransform viewCell;
            // Only items that still own a cell, active or cached, are refreshed; an item without
            // one waits for the layout pass to bind it.
            if (_activatingCells.TryGetValue(data, out viewCell))
            {
                _onUpdateCellCallback.Invoke(data, viewCell, index);
                return;
            }

            if (_inactiveCellsIndex.TryGetValue(data, out viewCell))
            {
                _onUpdateCellCallback.Invoke(data, viewCell, index);
            }

            return;
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // At runtime the grid is sized for all items, not just the instantiated cells, so the
            // content keeps its full scroll extent; in the editor the real children are counted.
            int cellCount = Application.isPlaying ? _data.Count : rectChildren.Count;
            int minColumns = 0;

            int preferredColumns = 0;
            if (constraint == Constraint.FixedColumnCount)
            {
                minColumns = preferredColumns = constraintCount;
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                // For example, 7 items in 3 rows give ceil(2.332)=3 columns; the 0.001 keeps exact
                // fits from rounding up, so 6 items give ceil(1.999)=2.
                minColumns = preferredColumns = Mathf.CeilToInt(cellCount / (float)constraintCount - 0.001f);
            }
            else
            {
                minColumns = 1;
                // Minimum is one column and preferred is a near-square grid, for example 4 columns
                // for 10 items.
                preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(cellCount));
            }

            // Width is padding plus columns times cell-plus-spacing, minus the trailing spacing; 3
            // columns of 100 with spacing 10 and no padding give 320.
            SetLayoutInputForAxis(
                padding.horizontal + (cellSize.x + spacing.x) * minColumns - (minColumns == 0 ? 0 : spacing.x),
                padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - (preferredColumns == 0 ? 0 : spacing.x),
                -1, /*flexible*/0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int cellCount = Application.isPlaying ? _data.Count : rectChildren.Count;
            int rowCount = 0;

            if (constraint == Constraint.FixedColumnCount)
            {
                // For example, 7 items in 3 columns give 3 rows.
                rowCount = Mathf.CeilToInt(cellCount / (float)constraintCount - 0.001f);
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                rowCount = constraintCount;
            }
            else
            {
                // Uses the columns that fit the current width; with width 320, cell 100 and
                // spacing 10, floor(330.001/110)=3, so 7 items need 3 rows.
                float width = rectTransform.rect.size.x;
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                rowCount = Mathf.CeilToInt(cellCount / (float)cellCountX);
            }

            float rectHeight = padding.vertical + (cellSize.y + spacing.y) * rowCount - (rowCount == 0 ? 0 : spacing.y);
            // Minimum and preferred height are the same value, so content fitting gives the exact
            // grid height.
            SetLayoutInputForAxis(rectHeight, rectHeight, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            // Unity runs the horizontal pass before the vertical one, so sizes are set before
            // positions and visibility are computed.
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
                // Only set the sizes when invoked for horizontal axis, not the positions.
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    RectTransform rect = rectChildren[i];

                    // Registering with the tracker marks these properties as driven, so they are
                    // not edited by hand and are released when the group is disabled.
                    m_Tracker.Add(this, rect,
                        DrivenTransformProperties.Anchors |
                        DrivenTransformProperties.AnchoredPosition |
                        DrivenTransformProperties.SizeDelta);

                    rect.anchorMin = Vector2.up;
                    rect.anchorMax = Vector2.up;
                    rect.sizeDelta = cellSize;
                }
                return;
            }

            int cellCount = Application.isPlaying ? _data.Count : rectChildren.Count;
            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;

            int cellCountX = 1;
            int cellCountY = 1;

            if (constraint == Constraint.FixedColumnCount)
            {
                cellCountX = constraintCount;
                cellCountY = Mathf.CeilToInt(cellCount / (float)cellCountX - 0.001f);
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                cellCountY = constraintCount;
                cellCountX = Mathf.CeilToInt(cellCount / (float)cellCountY - 0.001f);
            }
            else
            {
                // As many cells per axis as the rect allows; a non-positive step gives
                // int.MaxValue, which puts all items in one line.
                if (cellSize.x + spacing.x <= 0)
                {
                    cellCountX = int.MaxValue;
                }
                else
                {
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

            // startCorner values 0 to 3 are UpperLeft, UpperRight, LowerLeft and LowerRight, so
            // cornerX flags a right corner and cornerY a lower one.
            int cornerX = (int)startCorner % 2;
            int cornerY = (int)startCorner / 2;

            int cellsPerMainAxis // subset per row in implementation
                , actualCellCountX // total number of columns in implementation
                , actualCellCountY;
            // The start axis decides which count limits a line; with a horizontal start, 3 per row
            // and 7 items give 3 columns and ceil(7/3)=3 rows. With no items the clamp returns 0,
            // and the required space becomes 0.
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, cellCount);
                actualCellCountY = Mathf.CeilToInt(cellCount / (float)cellsPerMainAxis);
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, cellCount);
                actualCellCountX = Mathf.CeilToInt(cellCount / (float)cellsPerMainAxis);
            }

            // Size of the block of used cells; 3 by 3 cells of 100 with spacing 10 need 320 by
            // 320, and GetStartOffset places that block by padding and child alignment.
            Vector2 requiredSpace = new Vector2(
                actualCellCountX * cellSize.x + (actualCellCountX == 0 ? 0 : actualCellCountX - 1) * spacing.x,
                actualCellCountY * cellSize.y + (actualCellCountY == 0 ? 0 : actualCellCountY - 1) * spacing.y
            );
            Vector2 startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));

            // setup cells
            if (Application.isPlaying)
            {
                // calculate the parent viewport area in local space.
                var viewportRect = new Rect(Vector2.zero, _viewport.rect.size);
                // The group's pivot expressed in the viewport's local space; each cell's offset
                // from it decides overlap.
                Vector3 viewportPositionInLocalSpace = _viewport.InverseTransformPoint(transform.TransformPoint(Vector3.zero));

                // Every item is tested on each pass, so the cost grows with the data count, not
                // with the cell count.
                for (var dataIndex = 0; dataIndex < _data.Count; dataIndex++)
                {
                    var data = _data[dataIndex];
                    Vector3 positionInLocalSpace = GetCellLocalPosition(dataIndex, cellsPerMainAxis, cornerX, cornerY, actualCellCountX, actualCellCountY, startOffset);

                    // Layout positions run downward from the rect's top-left, so y is flipped and
                    // the offset of the top-left corner from the pivot is added; y is then flipped
                    // back to build the rect tested against the viewport.
                    Vector3 positionInViewportSpace = new Vector3(positionInLocalSpace.x, positionInLocalSpace.y * -1f)
                                                        + viewportPositionInLocalSpace
                                                        + new Vector3(rectTransform.rect.x, rectTransform.rect.y + rectTransform.rect.height);
                    var cellRect = new Rect(positionInViewportSpace.x, -positionInViewportSpace.y, m_CellSize.x, m_CellSize.y);

                    // if the cell is inside the viewport, activate the cell.
                    if (viewportRect.Overlaps(cellRect))
                    {
                        RectTransform viewCell;
                        // An item that already has an active cell keeps it and is only
                        // repositioned.
                        if (!_activatingCells.TryGetValue(data, out viewCell))
                        {
                            if (_inactiveCellsIndex.TryGetValue(data, out viewCell))
                            {
                                // use cache(with data index)
                                viewCell.gameObject.SetActive(true);
                                // It is the same item, so the cell still shows its content and no
                                // callback is queued; the struct's default equality finds the
                                // matching pool node.
                                _inactiveCellsPool.Remove(new DataCellPair(data, viewCell));
                                _inactiveCellsIndex.Remove(data);
                                _activatingCells.Add(data, viewCell);
                            }
                            else if (_inactiveCellsPool.First != null)
                            {
                                // reuse cell.
                                var reuseNode = _inactiveCellsPool.First;
                                // Takes the front pool entry; its previous item loses its cache
                                // entry so it cannot claim this cell later.
                                viewCell = reuseNode.Value.Cell;
                                if(reuseNode.Value.Data != null)
                                {
                                    _inactiveCellsIndex.Remove(reuseNode.Value.Data);
                                }
                                _inactiveCellsPool.RemoveFirst();

                                _activatingCells.Add(data, viewCell);

                                // callback will be raised update
                                _toUpdateDataCell.Enqueue(new DataCellPair(data, viewCell));
                            }
                            else
                            {
                                // if the cached cell does not exist, create and activate a new one.
                                viewCell = Instantiate(_cellPrefab, transform);
                                // Created only when the pool is empty; cells added here later
                                // return to the pool when they leave the viewport.
                                _activatingCells.Add(data, viewCell);

                                // callback will be raised after 1 frame.
                                _toUpdateDataCell.Enqueue(new DataCellPair(data, viewCell));
                            }
                        }

                        // set transform data.(as needed)
                        SetChildAlongAxis(viewCell, 0, positionInLocalSpace.x, base.cellSize[0]);
                        SetChildAlongAxis(viewCell, 1, positionInLocalSpace.y, base.cellSize[1]);
                    }
                    else
                    {
                        RectTransform viewCell;
                        // Leaving the viewport only parks the cell at the end of the pool, cached
                        // under its item, and Update hides it.
                        if (_activatingCells.TryGetValue(data, out viewCell))
                        {
                            _activatingCells.Remove(data);
                            _inactiveCellsPool.AddLast(new DataCellPair(data, viewCell));
                            _inactiveCellsIndex.Add(data, viewCell);
                        }
                    }
                }
            }
            else
            {
                // In editor preview, the real children are placed in order with the same slot math
                // and no viewport test.
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    Vector3 positionInLocalSpace = GetCellLocalPosition(i, cellsPerMainAxis, cornerX, cornerY, actualCellCountX, actualCellCountY, startOffset);

                    // set transform data.(as needed)
                    SetChildAlongAxis(rectChildren[i], 0, positionInLocalSpace.x, base.cellSize[0]);
                    SetChildAlongAxis(rectChildren[i], 1, positionInLocalSpace.y, base.cellSize[1]);
                }
            }

            // Self-sizing to the preferred size is why the class also implements
            // ILayoutSelfController; it runs after the cells are placed in the vertical pass.
            if ((_contentSizeFit & ContentSizeFitTypeEnum.Horizontal) != 0)
            {
                m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetTotalPreferredSize(0));
            }

            if ((_contentSizeFit & ContentSizeFitTypeEnum.Vertical) != 0)
            {
                m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetTotalPreferredSize(1));
            }
        }

        /// <summary>
        /// Maps a linear index to a grid slot and then to an offset from the top-left; with a
        /// horizontal start and 3 per line, index 5 is column 2, row 1, and a right start corner
        /// over 3 columns turns column 2 into 0.
        /// </summary>
        private Vector3 GetCellLocalPosition(int i, int cellsPerMainAxis, float cornerX, float cornerY, int actualCellCountX, int actualCellCountY, Vector2 startOffset)
        {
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

            if (cornerX == 1)
            {
                positionX = actualCellCountX - 1 - positionX;
            }
            if (cornerY == 1)
            {
                positionY = actualCellCountY - 1 - positionY;
            }

            var x = startOffset.x + (base.cellSize[0] + base.spacing[0]) * positionX;
            var y = startOffset.y + (base.cellSize[1] + base.spacing[1]) * positionY;

            return new Vector3(x, y);
        }

        /// <summary>
        /// Default struct equality compares both fields, which LinkedList.Remove relies on to find
        /// a pool node.
        /// </summary>
        private struct DataCellPair
        {
            public object Data;
            public RectTransform Cell;

            public DataCellPair(object data, RectTransform cell)
            {
                this.Data = data;
                this.Cell = cell;
            }
        }
    }
}

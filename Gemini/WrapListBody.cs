/*
 * Keeps icon data under unique keys and rebuilds a filtered, sorted array that feeds a wrap grid.
 * The filter and sorter setters only store their callbacks until ApplyAndUpdateData has supplied a
 * cell-update callback. After that, each setter re-runs ApplyAndUpdateData with the cached
 * callback. ApplyAndUpdateData filters the data, chains the sorters, then either hides the grid
 * and shows the empty text, or shows the grid with the new array, which GetAllSortedData returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
    public class WrapListBody : ListBody<IWrapListIconData>
    {
        /// <summary>
        /// The cast throws if the base gridLayoutGroup is not a WrapGridLayoutGroup.
        /// </summary>
        public WrapGridLayoutGroup WrapGrid => (WrapGridLayoutGroup)gridLayoutGroup;

        public Vector2 CellSize { set => WrapGrid.CellSize = value; }
        public Vector2 SpaceSize { set => WrapGrid.SpaceSize = value; }

        private Action<object, RectTransform, int> _onUpdateCell;
        private Func<object, bool> _filterCallback;
        private IEnumerable<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>> _sortCallback;
        private IWrapListIconData[] _filteredSortedData = new IWrapListIconData[0];

        public override void Clear()
        {
            base.Clear();
            WrapGrid.Clear();
        }

        public override void Add(string key, IWrapListIconData icon)
        {
            // A repeated key throws instead of replacing the stored icon.
            if (!_iconMap.ContainsKey(key))
                _iconMap.Add(key, icon);
            else
                throw new Exception("key dupicate : " + key);
        }

        public void SetFilterCallback(Func<object, bool> filter)
        {
            _filterCallback = filter;

            if (_onUpdateCell != null)
                ApplyAndUpdateData(_onUpdateCell);
        }

        // フィルタリングやソートがかかった状態で、すべてのデータを取得したいときに使う
        public IEnumerable<IIconData> GetAllSortedData()
        {
            return _filteredSortedData;
        }

        public void SetSortCalback(IEnumerable<Func<IEnumerable<IWrapListIconData>, IEnumerable<IWrapListIconData>>> sorters)
        {
            _sortCallback = sorters;

            if (_onUpdateCell != null)
                ApplyAndUpdateData(_onUpdateCell);
        }

        public void ApplyAndUpdateData(Action<object, RectTransform, int> onUpdateCell)
        {
            _onUpdateCell = onUpdateCell;

            // The query is deferred, and a null filter lets every item through.
            var data = _iconMap.Values.Where(d => _filterCallback == null || _filterCallback(d));

            if (_sortCallback != null)
            {
                // Sorters run in sequence order, and each one takes the previous sorter's output.
                foreach (var sorter in _sortCallback)
                    data = sorter(data);
            }

            // Count() and ToArray() each enumerate the query, so the filter and sorters run twice.
            if (data.Count() == 0)
            {
                ActivateEmptyText();
                WrapGrid.gameObject.SetActive(false);
                // Reset here so GetAllSortedData does not return the previous results.
                _filteredSortedData = new IWrapListIconData[0];
            }
            else
            {
                _filteredSortedData = data.ToArray();
                DeactivateEmptyText();
                WrapGrid.gameObject.SetActive(true);
                WrapGrid.SetDataSource(_filteredSortedData, onUpdateCell);
            }
        }
    }
}

/*
 * Concrete list body for IconBase icons. It adds layout handling on top of the generic store: the
 * first icon added in grid mode fixes the cell size for the whole grid, and every added icon is
 * parented under the active content. Other helpers show or hide all icons, run a caller-supplied
 * filter, and reorder icons by a new key sequence while the content is hidden.
 */
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using UnityEngine;
using System.Linq;

namespace Gemini
{
    public class ListBody : ListBody<IconBase>
    {
        public Vector2 CellSize { set { gridLayoutGroup.cellSize = value; } }
        public Vector2 SpaceSize { set { gridLayoutGroup.spacing = value; } }

        /// <summary>
        /// Both public add methods go through here. The base add registers the key, and then the
        /// icon is placed under the active content.
        /// </summary>
        private RectTransform AddIcon(string key, IconBase icon)
        {
            base.Add(key, icon);
            var iconRectTransform = icon.GetComponent<RectTransform>();
            // 一つ目要素を基本サイズにする
            switch (_bodyType)
            {
                case BodyType.GridLayoutGroup:
                    // _cellSize stays null only until the first grid icon arrives; later icons
                    // reuse that size even if they differ.
                    if (_cellSize == null)
                    {
                        _cellSize = iconRectTransform.sizeDelta;
                        // それでも値が設定されていない場合は直で指定する
                        if (_cellSize.Value.x == 0.0f && _cellSize.Value.y == 0.0f)
                        {
                            // Used only when the first icon reports a zero size on both axes, for
                            // example (0, 0); a size of (0, 50) is kept as it is.
                            _cellSize = new Vector2(110f, 110f);
                        }
                        gridLayoutGroup.cellSize = _cellSize.Value;
                    }
                    break;
                case BodyType.VericalLayoutGroup:
                    break;
                case BodyType.HorizontalLayoutGroup:
                    break;
            }
            // Passing false keeps the icon's local position, rotation and scale instead of
            // preserving its world placement.
            iconRectTransform.SetParent(_activeViewContent.transform, false);
            return iconRectTransform;
        }

        /// <summary>
        /// 最後尾に追加
        /// </summary>
        public override void Add(string key, IconBase icon)
        {
            var iconRectTransform = AddIcon(key, icon);
            // Resets the scale after reparenting; AddToNotScaling skips this and keeps whatever
            // scale the icon already has.
            iconRectTransform.localScale = Vector3.one;
        }

        public void AddToNotScaling(string key, IconBase icon)
        {
            var iconRectTransform = AddIcon(key, icon);
        }

        /// <summary>
        /// フィルター（仮）
        /// 持たれている初期リストを全件みて、フィルター条件で一致するアイテムを全件Show
        /// </summary>
        public void FilterIcons(System.Func<int> filterFunc)
        {
            // Every icon is hidden first. filterFunc is expected to show the matching icons itself
            // and return how many it showed.
            DeactivateAll();
            // 最低でも1件以上一致してる場合は、空text非活性化呼び出し
            if (0 < filterFunc.Invoke())
            {
                // When nothing matches, the empty text is left in its current state rather than
                // being turned on.
                DeactivateEmptyText();
            }
        }

        /// <summary>
        /// 全アイコンを非活性化
        /// </summary>
        public virtual void DeactivateAll()
        {
            foreach (var icon in _iconMap)
            {
                icon.Value.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 全アイコンを活性化
        /// </summary>
        public virtual void ActivateAll()
        {
            foreach (var icon in _iconMap)
            {
                icon.Value.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 持たれているアイコンを全て取得
        /// </summary>
        /// <returns>IconBase List</returns>
        public virtual System.Collections.Generic.List<IconBase> GetAllIcon()
        {
            return _iconMap.Select(kv => kv.Value).ToList();
        }

        public virtual async Task SortByNewKeys(System.Collections.Generic.List<string> newKeys)
        {
            // The content is hidden while sibling indices change and shown again once all keys are
            // processed.
            _activeViewContent.gameObject.SetActive(false);
            await newKeys.BufferEach((key, index) =>
            {
                // Returns false once the map is gone; otherwise each key is handled.
                if (null == _iconMap) return false;
                var icon = Find(key);
                if (icon != null)
                {
                    // Keys with no icon are skipped, and each found icon moves to the index passed
                    // with its key.
                    icon.transform.SetSiblingIndex(index);
                }
                return true;
            }, 40); // 画面に収まる数より多い10の倍数ならいくつでも良い バッファー分の量だけSetSiblingIndexを並列処理する
            _activeViewContent.gameObject.SetActive(true);
        }
    }
}

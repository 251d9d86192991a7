/*
 * Generic list store behind every list view. It keeps _iconMap (unique key to icon) and
 * _selectedIconKeys (selected keys in selection order), and drives the serialized scroll, layout,
 * empty-text and message pieces. Initialize must run before icons are added or the list is
 * scrolled, because it chooses which content rect is active and hands it to the ScrollRect.
 * Adding, removing and clearing keep the empty text in step with the map. When
 * IsSelectOrderVisible is on, selecting and unselecting keep each icon's SelectedOrder equal to
 * its 1-based position in the key list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Gemini
{
    public abstract class ListBody<T> : MonoBehaviour
    where T : class, IIconData
    {
        protected BodyType _bodyType;
        /// <summary>
        /// Null until a subclass records the first cell size; Initialize does not reset it.
        /// </summary>
        protected Vector2? _cellSize;
        [SerializeField]
        protected GameObject viewPort;
        [SerializeField]
        protected RectTransform viewContentForGrid;
        [SerializeField]
        protected RectTransform viewContentForVertical;
        [SerializeField]
        protected GridLayoutGroup gridLayoutGroup;
        [SerializeField]
        protected VerticalLayoutGroup verticalLayoutGroup;
        /// <summary>
        /// Points to viewContentForGrid or viewContentForVertical, depending on the body type
        /// passed to Initialize.
        /// </summary>
        protected RectTransform _activeViewContent;
        [SerializeField]
        protected ScrollRect scrollRect;
        [SerializeField]
        protected CommonScrollbar scrollbar;
        // リストが空の場合はこちらを表示
        [SerializeField]
        private RectTransform emptyTextArea;     // グレーで透明になったを活性化する
        [SerializeField]
        private Text emptyText;
        // リストにメッセージを乗せる
        [SerializeField]
        private RectTransform messageTextArea;   // グレーで透明になったを活性化する
        [SerializeField]
        private Text messageText;
        [SerializeField]
        private Image listAreaMask;    // リストのエリアマスクをつける
        [SerializeField]
        protected Image backgroundImage;
        [SerializeField]
        protected Image scrollShadowImage;

        public GameObject ViewPort { get { return viewPort; } }
        internal GridLayoutGroup GridLayoutGroup { get { return gridLayoutGroup; } }

        public RectTransform ActiveViewContent { get { return _activeViewContent; } }
        public ScrollRect ScrollRect { get { return scrollRect; } }
        public RectTransform ScrollRectContent { get { return scrollRect.content; } }
        public CommonScrollbar Scrollbar { get { return scrollbar; } }

        // キーは必ずユニーク
        protected Dictionary<string, T> _iconMap = new Dictionary<string, T>();
        // 選択中のアイコンのキーリスト
        // 配列ではなくリストにすることでソートを保持する
        protected ReactiveCollection<string> _selectedIconKeys = new ReactiveCollection<string>();

        // アイコン数取得
        public int Count { get { return _iconMap.Count; } }
        // 選択されているアイコン数取得
        public int SelectedCount { get { return _selectedIconKeys.Count; } }

        public Image BackgroundImage { get { return backgroundImage; } }
        public Image ScrollShadowImage { get { return scrollShadowImage; } }

        internal Dictionary<string, T> IconMap { get { return _iconMap; } }

        public void SetBackgroundColor(Color col)
        {
            backgroundImage.color = col;
        }
        /// <summary>
        /// Listbodyの中にある選択中のアイコンのキーリストのコピー
        /// </summary>
        public List<string> SelectedIconKeys
        {
            get
            {
                // Returns a fresh list each time, so changes made by the caller do not affect the
                // selection.
                return _selectedIconKeys.ToList();
            }
        }

        /// <summary>
        /// IconMapの中身のリスト
        /// </summary>
        public List<T> AllIcons
        {
            get
            {
                return _iconMap.Values.ToList();
            }
        }
        public bool IsMultiSelectable { get; set; }
        public bool IsSelectOrderVisible { get; set; }

        /// <summary>
        /// All zeros; ScrollToTop also zeroes x and z, unlike Initialize, which keeps them.
        /// </summary>
        private Vector3 scrollToTop = new Vector3(0, 0, 0);

        public virtual void Initialize(
            BodyType bodyType, ListLayoutOption layoutOption, Sprite background, string emptyText)
        {
            _bodyType = bodyType;

            if (background != null)
            {
                backgroundImage.sprite = background;
            }

            // The grid uses both padding and spacing from the option; the vertical layout takes
            // only its vertical spacing. The horizontal case configures nothing and leaves the
            // content reference unchanged.
            switch (bodyType)
            {
                case BodyType.GridLayoutGroup:
                    gridLayoutGroup.padding = layoutOption.ListPadding;
                    gridLayoutGroup.spacing = layoutOption.ListSpacing;
                    _activeViewContent = viewContentForGrid;
                    break;
                case BodyType.VericalLayoutGroup:
                    verticalLayoutGroup.spacing = layoutOption.VerticalLayoutSpecing;
                    _activeViewContent = viewContentForVertical;
                    break;
                case BodyType.HorizontalLayoutGroup:
                    break;
            }
            _activeViewContent.gameObject.SetActive(true);
            // The chosen content is moved under the viewport and becomes the ScrollRect's content,
            // so scrolling drives it.
            _activeViewContent.transform.SetParent(viewPort.transform);
            scrollRect.content = _activeViewContent;
            var orgPos = _activeViewContent.transform.localPosition;
            // Only y is reset to 0, which starts the list at the top while keeping the prefab's x
            // and z.
            _activeViewContent.transform.localPosition = new Vector3(orgPos.x, 0, orgPos.z);

            // The message and its mask start hidden. The empty-text area keeps its prefab state;
            // only its string is set.
            messageTextArea.gameObject.SetActive(false);
            listAreaMask.gameObject.SetActive(false);
            SetEmptyText(emptyText);
        }

        /// <summary>
        /// ListBodyコンテンツをスクロールで上まで持ってくる
        /// </summary>
        public void ScrollToTop()
        {
            if (_activeViewContent.transform.localPosition != scrollToTop)
            {
                _activeViewContent.transform.localPosition = scrollToTop;
            }
        }


        /// <summary>
        /// 最後尾に追加
        /// </summary>
        public virtual void Add(string key, T icon)
        {
            // A duplicate key is ignored, so the first icon stored under a key stays.
            if (_iconMap.ContainsKey(key)) return;
            _iconMap.Add(key, icon);
            DeactivateEmptyText();
        }

        /// <summary>
        /// キーからアイコン要素検索
        /// </summary>
        /// <returns>なければnull</returns>
        public T Find(string key)
        {
            T iconBase = null;
            // TryGetValue leaves the default null when the key is missing.
            _iconMap.TryGetValue(key, out iconBase);
            return iconBase;
        }

        // 要素をリストから削除する
        public void Remove(string key)
        {
            T item;
            if (_iconMap.TryGetValue(key, out item))
            {
                _iconMap.Remove(key);
                // The key also leaves the selection, and the removed icon is disposed.
                _selectedIconKeys.Remove(key);
                item.Dispose();
            }
            // Runs even when the key was not found, so removing from an empty list still shows the
            // empty text.
            if (_iconMap.Count == 0)
            {
                ActivateEmptyText();
            }
        }

        // リストをクリアする
        public virtual void Clear()
        {
            foreach (var i in _iconMap)
            {
                // Each icon is disposed before the map and the selection are emptied.
                i.Value.Dispose();
            }
            _iconMap.Clear();
            _selectedIconKeys.Clear();

            ActivateEmptyText();
        }

        // リストは空か
        public bool IsEmpty()
        {
            return (_iconMap.Count == 0);
        }

        // キーのアイコンを選択する
        public virtual T Select(string key)
        {
            T foundIcon = Find(key);
            // An already selected or unknown key changes nothing; the found icon, or null, is
            // still returned.
            if (foundIcon != null && !_selectedIconKeys.Contains(key))
            {
                // In single-select mode the earliest selected key is unselected first, so at most
                // one key stays selected.
                if (IsMultiSelectable == false && 0 < _selectedIconKeys.Count )
                {
                    Unselect( _selectedIconKeys[0] );
                }

                // A key that is already selected is not added again.
                _selectedIconKeys.Add(key);

                if ( IsSelectOrderVisible )
                {
                    // The order is the list length after adding, so the third selected icon gets
                    // order 3.
                    foundIcon.SelectedOrder = _selectedIconKeys.Count;
                }

                foundIcon.Select();
            }
            return foundIcon;
        }

        // キーのアイコンの選択を解除する
        public virtual void Unselect(string key)
        {
            T foundIcon = Find(key);
            if (foundIcon != null)
            {
                if ( _selectedIconKeys.Contains(key) )
                {
                    foundIcon.Unselect();

                    if ( IsSelectOrderVisible )
                    {
                        // Shift orders
                        for ( int i = foundIcon.SelectedOrder; i < _selectedIconKeys.Count; ++i )
                        {
                            _iconMap[_selectedIconKeys[i]].SelectedOrder = i;
                            // Select is applied again to each shifted icon after its order
                            // changes.
                            _iconMap[_selectedIconKeys[i]].Select();
                        }

                        foundIcon.SelectedOrder = 0;
                    }

                    // The key is removed only after the loop, because the loop indexes the list
                    // with the key still in place.
                    _selectedIconKeys.Remove(key);
                }
            }
        }

        // 全ての選択状態を解除する
        public virtual void UnselectAll()
        {
            // The key list is emptied first; then only icons that report IsSelected get their
            // order reset and are unselected.
            _selectedIconKeys.Clear();

            foreach (var icon in _iconMap.Values )
            {
                if (icon.IsSelected)
                {
                    icon.SelectedOrder = 0;
                    icon.Unselect();
                }
            }
        }

        /// <summary>
        /// 空状態の時に綺麗に見れるように 何か文字を設定できるとよい
        /// </summary>
        public void SetEmptyText(string text)
        {
            emptyText.text = text;
        }
        public void ChangeEmptyTextBestFit(bool isSetBestFit)
        {
            emptyText.resizeTextForBestFit = isSetBestFit;
        }

        public void SetMessageText(string text)
        {
            messageText.text = text;

            messageTextArea.gameObject.SetActive(true);
            listAreaMask.gameObject.SetActive(true);
        }

        public void DeleteMessageText()
        {
            messageText.text = string.Empty;

            messageTextArea.gameObject.SetActive(false);
            listAreaMask.gameObject.SetActive(false);
        }

        public void ActivateEmptyText()
        {
            // A missing area is tolerated, and the state is changed only when it differs;
            // DeactivateEmptyText below does the same.
            if (emptyTextArea != null && !emptyTextArea.gameObject.activeSelf)
            {
                emptyTextArea.gameObject.SetActive(true);
            }
        }

        public void DeactivateEmptyText()
        {
            if (emptyTextArea != null && emptyTextArea.gameObject.activeSelf)
            {
                emptyTextArea.gameObject.SetActive(false);
            }
        }
    }
}

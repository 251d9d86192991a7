/*
 * Base for deployable scrollable lists. OnDeploy sizes this object from the layout margins,
 * creates a ListBody from the cached prefab, fills in any spacing, padding or body type the option
 * left unset from the virtual defaults, and initializes the body. Nearly every other member
 * forwards to _listBody, so OnDeploy must run first. Members using null checks (IsMultiSelectable,
 * SetEmptyText, IsEmpty and similar) do nothing or return a fallback before that. Members such as
 * Count, Remove, Clear, Select and ScrollToTop dereference the body directly. Subclasses supply
 * DefaultEmptyText and may override the layout defaults.
 */
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GemAndExpantionShopDialog = Gemini.Shop.GemAndExpantionShopDialog;
using System.Collections.Generic;
using GeServerAgent.Utility;

namespace Gemini
{
    /// <summary>
    /// Gridリスト基底クラス(導入側で値を与える必要はなく、使いやすいようにデフォルト値を持たせておく)
    /// </summary>
    public abstract class ListBase : DeployableComponentBase
    {
        [SerializeField]
        private Sprite backgroundSprite;

        protected ListBody _listBody;

        public abstract string DefaultEmptyText { get; }

        /// <summary>
        /// Used only when the deploy option carries no BodyType of its own.
        /// </summary>
        protected virtual BodyType UseBodyType
        {
            get
            {
                return BodyType.GridLayoutGroup;
            }
        }

        /// <summary>
        /// Default gap of 10 horizontally and vertically between cells, used when the option's
        /// spacing has no value.
        /// </summary>
        protected virtual Vector2 ListSpacing
        {
            get
            {
                return new Vector2(10.0f, 10.0f);
            }
        }

        protected virtual RectOffset ListPadding
        {
            get
            {
                // RectOffset takes left, right, top, bottom, so this is 10 on the left, top and
                // bottom and 0 on the right.
                return new RectOffset(10, 0, 10, 10);
            }
        }

        //--------------------------------------------------------
        // public
        //--------------------------------------------------------
        // リスト要素数を調べる
        public int Count { get { return _listBody.Count; } }
        internal ListBody ListBody { get { return _listBody; } }
        public RectTransform ActiveViewContent { get { return ListBody.ActiveViewContent; } }

        public bool UseDialogFrame { get { return true; } }

        public CommonScrollbar Scrollbar { get { return _listBody.Scrollbar; } }

        // 選択中のキー数を調べる
        public int SelectedCount
        {
            get { return _listBody.SelectedCount; }
        }

        // 複数選択可能か
        public bool IsMultiSelectable
        {
            // Before deploy there is no body, so this reads false and the setter below drops the
            // value; set it after OnDeploy for it to take effect.
            get { return _listBody?.IsMultiSelectable ?? false; }
            set
            {
                if (null != _listBody) _listBody.IsMultiSelectable = value;
            }
        }

        public bool IsSelectOrderVisible
        {
            get { return _listBody?.IsSelectOrderVisible ?? false; }
            set
            {
                if (null != _listBody) _listBody.IsSelectOrderVisible = value;
            }
        }


        // 要素をリストから削除する
        public void Remove(string key)
        {
            _listBody.Remove(key);
        }

        // リストをクリアする
        public void Clear()
        {
            // The body disposes every icon and clears the selection before the subclass hook runs.
            _listBody.Clear();
            OnClear();
        }
        protected virtual void OnClear() { }

        public void SetBackgroundColor(Color col)
        {
            _listBody?.SetBackgroundColor(col);
        }

        // リストは空か
        public bool IsEmpty()
        {
            // Before deploy this logs a warning and reports not empty, rather than throwing.
            if (null == _listBody)
            {
                GeLogger.Warning("_listBody is null...");
                return false;
            }
            return _listBody.IsEmpty();
        }

        public void ScrollToTop()
        {
            _listBody.ScrollToTop();
        }

        public void ScrollbarTopSystem()
        {
            // Moves the scrollbar value itself, whereas ScrollToTop moves the content's local
            // position.
            Scrollbar.ScrollBar.value = 1f;
        }

        // キーのアイコンを選択する
        public IconBase Select(string key)
        {
            return _listBody.Select(key);
        }

        // キーのアイコンの選択を解除する
        public void Unselect(string key)
        {
            _listBody.Unselect(key);
        }

        // 全ての選択状態を解除する
        public void UnselectAll()
        {
            _listBody.UnselectAll();
        }

        //--------------------------------------------------- Deployable
        /**
         * @return Task
         */
        public override async Task OnDeploy(
            IDeployerComponent deployer, LayoutOption layoutOption)
        {
            //ListBase自体のサイズを調整し
            var listRectTransform = gameObject.GetComponent<RectTransform>();
            // TKGさんのデフォルト値を代入する
            listRectTransform.offsetMin = new Vector2(layoutOption.MarginLeft, layoutOption.MarginBottom);
            // offsetMax keeps the right edge on its anchor and pulls the top edge down by
            // MarginTop; for example, MarginTop 20 gives a y of -20.
            listRectTransform.offsetMax = new Vector2(0, -layoutOption.MarginTop);
            // A zero or negative height leaves the height that the anchors and offsets produce.
            if (0 < layoutOption.Height)
            {
                // オーバーロードしてる右側は、アンカーが中央の場合にもちゃんと設定値を使用できるように追加した
                listRectTransform.SetHeight(layoutOption.Height, false);
            }

            // リスト本体
            _listBody = Instantiate<ListBody>(
                SingletonMonoBehaviour<ListPrefabCache>.Instance.ListBodyPrefab, transform);
            // The option is filled in place, so the caller's ListLayoutOption object receives the
            // default spacing and padding.
            ListLayoutOption useOption = layoutOption as ListLayoutOption;
            if (!useOption.listSpacing.HasValue)
            {
                useOption.ListSpacing = ListSpacing;
            }

            if (null == useOption.ListPadding)
            {
                useOption.ListPadding = ListPadding;
            }

            // A body type set on the option wins over the subclass default.
            var bodyType = (useOption.BodyType.HasValue) ? useOption.BodyType : UseBodyType;
            _listBody.Initialize(bodyType.Value, useOption, backgroundSprite, DefaultEmptyText);
            var useBodyRectTransform = _listBody.GetComponent<RectTransform>();
            // Zero offsets stretch the body exactly over this object's rect.
            useBodyRectTransform.offsetMin = Vector2.zero;    // 要素一個分くらいの余白があるのを消す
            useBodyRectTransform.offsetMax = Vector2.zero;
            // With a positive width, the viewport gets that width and the scrollbar is placed just
            // beside it. For example, Width 600 and SpacingScrollbarForSide 12 put the scrollbar
            // at x 612.
            if (0 < layoutOption.Width)
            {
                var viewPortRect = _listBody.ViewPort.GetComponent<RectTransform>();
                viewPortRect.sizeDelta = new Vector2(layoutOption.Width, viewPortRect.sizeDelta.y);
                var orgBarPos = _listBody.Scrollbar.transform.localPosition;
                _listBody.Scrollbar.transform.localPosition = new Vector3(
                    (layoutOption.Width + layoutOption.SpacingScrollbarForSide), orgBarPos.y);
            }

            // The list takes the body's width and keeps its own height.
            listRectTransform.sizeDelta = new Vector2(
                useBodyRectTransform.sizeDelta.x, listRectTransform.sizeDelta.y);
            // No work here is asynchronous; the returned task completes as soon as the method
            // does.
            await Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        public Image BackgroundImage
        {
            get
            {
                return _listBody.BackgroundImage;
            }
        }

        public Image ScrollShadowImage
        {
            get
            {
                return _listBody.ScrollShadowImage;
            }
        }

        /// <summary>
        /// 空状態の時に綺麗に見れるように 何か文字を設定できるとよい
        /// </summary>
        public void SetEmptyText(string emptyText)
        {
            _listBody?.SetEmptyText(emptyText);
        }
        public void ChangeEmptyTextBestFit(bool isSetBestFit)
        {
            _listBody?.ChangeEmptyTextBestFit(isSetBestFit);
        }

        public void SetMessageText(string messageText)
        {
            // The empty-list text is hidden first so the message does not overlap it.
            ActivateEmptyText(false);
            _listBody?.SetMessageText(messageText);
        }

        public void DeleteMessageText()
        {
            // The empty text is turned back on whether or not the list holds icons.
            ActivateEmptyText(true);
            _listBody?.DeleteMessageText();
        }

        public void ActivateEmptyText(bool active)
        {
            if (active)
            {
                _listBody?.ActivateEmptyText();
            }
            else
            {
                _listBody?.DeactivateEmptyText();
            }
        }

        /// <summary>
        /// 選択されているアイコンのキー一覧取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectedIconKeys()
        {
            // The body returns a copy, so the caller may change the list freely; with no body the
            // result is an empty list, never null.
            if (null != _listBody && null != _listBody.SelectedIconKeys)
            {
                return _listBody.SelectedIconKeys;
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 選択されているアイコンを取得
        /// </summary>
        /// <returns></returns>
        public List<IconBase> GetSelectedIcons()
        {
            // Icons come back in selection order. Keys whose icon can no longer be found are
            // skipped, so the result can be shorter than SelectedCount.
            var icons = new List<IconBase>();
            if (null != _listBody && null != _listBody.SelectedIconKeys)
            {
                foreach (var key in _listBody.SelectedIconKeys)
                {
                    var icon = _listBody.Find(key);
                    if (null != icon)
                    {
                        icons.Add(icon);
                    }
                }
            }
            return icons;
        }
    }
}

/*
 * A grid list component that creates a WrapListBody at deploy time and then forwards data,
 * selection, scrolling and filter calls to it. OnDeploy sizes the root RectTransform from the
 * layout option and instantiates the body from the cached prefab under this object. It then fills
 * the layout option's gaps with the subclass defaults, initializes and fits the body, and finally
 * awaits OnDeployInherit. _listBody stays null until then. IsMultiSelectable and
 * IsSelectOrderVisible tolerate this, reading false and ignoring writes. The other members need
 * OnDeploy to have run.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using Gemini.Resource;
using GeServerAgent.Model.Config;
using Gemini.UI;

namespace Gemini
{
    public abstract class WrapListBase<TData> : DeployableComponentBase where TData : IWrapListIconData
    {
        /// <summary>
        /// Invoked with an entry after its cell is refreshed, both by Refresh(TData) and by the
        /// data-binding callbacks in WrapGuardianListBase.
        /// </summary>
        public Action<TData> OnRefreshData;

        // オブジェクト
        protected WrapListBody _listBody;
        // 継承側が外から変更可能。使っていない場合はnull。
        // ガーディアン画面のみ最大化することを想定している。ガーディアン画面はListSpacingを親から見て外部化してしまうため、背景が二重で表示されてしまう。
        // ライフラインパネルのガーディアン画面は背景が無くてよく、構造上都合が悪いため最大化は放棄。
        [SerializeField]
        protected UnityEngine.Sprite backgroundSprite;

        /// <summary>
        /// Its RectTransform becomes the grid's cell prefab in OnDeploy.
        /// </summary>
        protected abstract UnityEngine.Component IconPrefab { get; }
        public abstract string DefaultEmptyText { get; }
        /// <summary>
        /// Used only when the layout option has no spacing of its own; ListPadding works the same
        /// way and builds a new RectOffset on each read.
        /// </summary>
        protected virtual UnityEngine.Vector2 ListSpacing
        {
            get
            {
                return new UnityEngine.Vector2(13, 10);
            }
        }
        protected virtual RectOffset ListPadding
        {
            get
            {
                return new RectOffset(10, 10, 10, 10);
            }
        }
        
        public WrapListBody ListBody
        {
            get
            {
                return _listBody;
            }
        }
        public int Count
        {
            get
            {
                return _listBody.Count;
            }
        }
        public bool IsMultiSelectable
        {
            get
            {
                return _listBody?.IsMultiSelectable ?? false;
            }
            set
            {
                if(null != _listBody)
                {
                    _listBody.IsMultiSelectable = value;
                }
            }
        }
        /// <summary>
        /// Read once in OnDeploy, so it must be set before deploying; when false, the body gets an
        /// empty string as its empty text.
        /// </summary>
        public bool IsUseEmptyText { get; set; }
        public int SelectedCount
        {
            get
            {
                return _listBody.SelectedCount;
            }
        }
        public bool IsSelectOrderVisible
        {
            get
            {
                return _listBody?.IsSelectOrderVisible ?? false;
            }
            set
            {
                if (null != _listBody)
                {
                    _listBody.IsSelectOrderVisible = value;
                }
            }
        }

        public async override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // 親オブジェクトによるオーバーライドで、
            // _listBody会外側の幅を広げたときにスクロールバーも画像もはみ出す表示になっていたので、
            // _listBodyを常にサイズが変わらないようにして、ListBodyの親のゲームオブジェクトにデータを置いておくことにした。

            // 最上部のゲームオブジェクトにサイズ情報を置いておく
            var listRect = this.gameObject.GetComponent<RectTransform>();

            // レイアウトセットしていなかったの追加
            listRect.offsetMin = new Vector2(layoutOption.MarginLeft, layoutOption.MarginBottom);
            // offsetMax is the upper-right corner's offset, so the top margin is negated to move
            // the edge inward: MarginTop 20 gives y = -20, while the right edge stays on its
            // anchor.
            listRect.offsetMax = new Vector2(0, layoutOption.MarginTop * -1);

            // A zero or negative height keeps the anchored height.
            if (0 < layoutOption.Height)
            {
                listRect.SetHeight(layoutOption.Height);
            }

            // リストを作る
            this._listBody = Instantiate(SingletonMonoBehaviour<ListPrefabCache>.Instance.WrapListBodyPrefab, transform);
            
            // The cast throws unless the deployer passed a ListLayoutOption.
            ListLayoutOption listLayoutOption = (ListLayoutOption)layoutOption;
            if(!listLayoutOption.listSpacing.HasValue)
            {
                listLayoutOption.ListSpacing = this.ListSpacing;
            }
            if (null == listLayoutOption.ListPadding)
            {
                listLayoutOption.ListPadding = this.ListPadding;
            }

            this._listBody.WrapGrid.CellPrefab = this.IconPrefab.GetComponent<RectTransform>();

            string drawEmptyText;
            if(IsUseEmptyText)
            {
                drawEmptyText = DefaultEmptyText;
            }
            else
            {
                drawEmptyText = "";
            }

            this._listBody.Initialize(BodyType.GridLayoutGroup, listLayoutOption, backgroundSprite, drawEmptyText);

            // 大きさ調整
            var listBodyRect = this._listBody.GetComponent<RectTransform>();
            // Zero offsets pin the body's corners to its anchors inside this object.
            listBodyRect.offsetMin = Vector2.zero;
            listBodyRect.offsetMax = Vector2.zero;
            if (0 < layoutOption.Width)
            {
                // ビューポートに対して横幅指定
                // スクロールバーの越える部分も自動で切り取ってくれる。
                var viewPort = this._listBody.ViewPort.GetComponent<RectTransform>();
                viewPort.sizeDelta = new Vector2(layoutOption.Width, viewPort.sizeDelta.y);

                var scrollbar = this._listBody.Scrollbar.transform;
                var sPos = scrollbar.localPosition;
                // The scrollbar sits just past the viewport: Width 600 with
                // SpacingScrollbarForSide 8 gives x = 608, keeping y and setting z to 0.
                scrollbar.localPosition = new Vector3(layoutOption.Width + layoutOption.SpacingScrollbarForSide, sPos.y);
            }

            // Only the width is copied up from the body; the root keeps the height set earlier.
            listRect.sizeDelta = new Vector2(listBodyRect.sizeDelta.x, listRect.sizeDelta.y);

            // 追加処理
            await this.OnDeployInherit();
        }

        public override void OnUndeploy()
        {
        }

        public IEnumerable<TData> GetAllData()
        {
            return _listBody.GetAllSortedData().Cast<TData>();
        }

        public TData GetData(string key)
        {
            var icon = _listBody.Find(key);
            return (icon == null) ? default(TData) : (TData)icon;
        }

        /// <summary>
        /// This returns AllIcons[0] whenever the body is non-empty. That entry is the remove button
        /// only when InitializeGuardians added one; otherwise it is simply the first icon.
        /// </summary>
        public TData GetRemoveButtonData()
        {
            if (this._listBody.Count == 0)
            {
                return default(TData);
            }
            else
            {
                return (TData)this._listBody.AllIcons[0];

            }
        }

        public virtual void Clear()
        {
            this._listBody.Clear();
        }

        public virtual void Remove(string key)
        {
            this._listBody.Remove(key);
        }

        public virtual void Refresh(string key)
        {
            var data = this._listBody.Find(key);
        }

        /// <summary>
        /// Redraws the cell bound to this data, then notifies OnRefreshData.
        /// </summary>
        public virtual void Refresh(TData data)
        {
            this._listBody.WrapGrid.UpdateCellByData(data);
            OnRefreshData?.Invoke(data);
        }

        public TData Select(string key)
        {
            return (TData)_listBody.Select(key);
        }

        // 全解除
        public void UnselectAll()
        {
            this._listBody.UnselectAll();
        }

        public void Unselect(string playerUnitId)
        {
            this._listBody.Unselect(playerUnitId);
        }

        // リストの一番上まで戻る
        public void ScrollToTop()
        {
            this._listBody.ScrollToTop();
        }

        public List<String> GetSelectedKeys()
        {
            return _listBody.SelectedIconKeys;
        }

        /// <summary>
        /// Hook for subclass setup, awaited as the final step of OnDeploy once the body is
        /// initialized and sized.
        /// </summary>
        protected virtual Task OnDeployInherit()
        {
            return Task.CompletedTask;
        }

    }
}

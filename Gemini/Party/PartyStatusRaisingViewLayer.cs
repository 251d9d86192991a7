/*
 * Drives the party-screen layer where the player picks one unit and opens the status-raising
 * dialog for it. Entering the layer deploys the counter, unit list and header the first time and
 * scales them for wide screens. It then rebuilds the list from all owned units. If the page model
 * names a target unit, that unit is selected and its dialog opens at once. Subscriptions made in
 * ViewLayerBind keep the list, the selection and the two raise buttons in step with unit changes,
 * raise results and the panel-open flag.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using Gemini.Resource.Cache;
using ViewLayer.StatusRaising;
using System.Threading.Tasks;

namespace Gemini.Party
{
    public class PartyStatusRaisingViewLayer : PageViewLayerBase<PartyPageModel>
    {
        [SerializeField]
        private Button statusRaisingButton;

        [SerializeField]
        private GameObject statusRaisingDisableButton;

        [SerializeField]
        private Button abilityDisplayChangeButton;

        [SerializeField]
        private Text abilityDisplayChangeText;

        /// <summary>
        /// The unit currently chosen. It decides which raise button shows and is what the raise
        /// dialog receives. InitializeAllList clears it, and it is re-fetched when that unit's
        /// parameters change.
        /// </summary>
        private UnitEntity selectedEntity;
        
        /// <summary>
        /// Deployed on first use by StatusRaisingOnClick and reused. The close callback handed to
        /// the dialog resets it to null, so the next click deploys a fresh one.
        /// </summary>
        private PartyStatusRaisingDialog _unitDialog;
        
        /// 左上一欄目リスト
        private ListHeader _listHeader;
        /// 右上数字リスト
        private ListCounter _listCounter;
        /// 左下リスト
        protected WrapUnitList _unitList;

        
        /// 編成詳細Txt
        [SerializeField]
        private GameObject _description;

        
        public override ViewLayerFlagName MyLayerFlagName
        {
            get { return ViewLayerFlagName.PartyStatusRaising; }
        }
        
        protected override DestinationPageType MyPageType
        {
            get { return DestinationPageType.Party; }
        }
        
        protected override UiSceneType? MySceneType
        {
            get { return UiSceneType.PartyUnitBreak; }
        }
        
        public override SceneFlag MySceneFlag
        {
            get { return SceneFlag.PartyEdit; }
        }
        
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the unit list is dropped on page leave, so the next OnEnterViewLayer redeploys it.
        /// The header and counter are kept.
        /// </summary>
        protected override Task OnLeavePage()
        {
            _unitList?.Clear();
            _unitList = null;
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Leaving only this layer keeps the list but clears its selection.
        /// </summary>
        protected override Task OnLeaveViewLayer()
        {
            _unitList?.UnselectAll();
            return Task.CompletedTask;
        }

        protected override async Task OnEnterViewLayer (bool isFirstEnter)
        {
            #region ■事前準備
            PageModel.CurrentViewLayer = MyLayerFlagName;

            // Used only when the list is deployed for the first time.
            ListLayoutOption listLayoutOption = new ListLayoutOption()
            {
                Width = 753,
                Height = 380,
                MarginTop = 46,
                MarginLeft = 183,
                UseCenterAnchor = true
            };
            #endregion

            #region ■右上数値リスト
            // Each part is deployed once and then kept. By the wide-screen block below, all three
            // are set, and that block dereferences them.
            if (null == _listCounter)
            {
                _listCounter = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListCounter(
                    this,
                    new LayoutOption() { MarginTop = -250, MarginLeft = 690, UseCenterAnchor = true });
            }
            #endregion


            #region ■左リスト
            if (null == _unitList)
            {
                _unitList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployWrapUnitList(this, listLayoutOption, null);
            }
            #endregion

            #region ■左上欄目リスト
            if (null == _listHeader)
            {
                _listHeader = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployListHeader(
                    this, new LayoutOption()
                    {
                        MarginTop = 185,
                        MarginLeft = 178,
                        UseCenterAnchor = true
                    });

                // フィルタボタン、コンポーネント初期化
                _listHeader.Initialize();

                // Sort and filter changes picked in the header call back into ApplyUnitSort and
                // ApplyUnitFilters, which subclasses may override.
                _listHeader.SetUnitSortFilter(ApplyUnitSort, ApplyUnitFilters);
            }

            // Runs on every enter and places the parts at fixed positions and scale on screens
            // wider than the default aspect, overriding the deploy-time layout.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                _listCounter.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _listCounter.transform.localPosition =
                    new Vector2(30, -205);

                _unitList.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _unitList.transform.localPosition =
                    new Vector2(-370, -25);

                _listHeader.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _listHeader.transform.localPosition =
                    new Vector2(-375, 141);

                _description.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _description.transform.localPosition =
                    new Vector2(-480, -10);
            }

            #endregion

            #region ■共通処理
            // The list is rebuilt before OnEnterViewLayerParts, because selecting a target unit
            // needs its entry to exist in the list.
            InitializeAllList();

            await OnEnterViewLayerParts();
            #endregion
        }

        protected virtual void ApplyUnitSort(PlayerDataSortType sortType)
        {
            _unitList.ApplyMutipleSort(
                // 名前＞ID＞ソートタイプの適用順
                PlayerDataSortType.NameAsc,
                PlayerDataSortType.IdAsc,
                sortType);

            // After sorting, the chosen type is stored on every entry's SortType, so each entry
            // carries the active sort.
            foreach (var listViewData in _unitList.GetAllData())
            {
                listViewData.SortType = sortType;
            }
        }

        // 引数：ソート条件の有効化リスト
        protected virtual void ApplyUnitFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            // Filtering is left entirely to the list. The enumerable holds the filter types
            // currently enabled.
            _unitList.ApplyFilters(filters);
        }
        
        private async Task OnEnterViewLayerParts()  
        {
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();

            // Handles the case where another screen named a target unit. The unit is selected,
            // highlighted and its dialog opened. Setting isPanel to true then hides both raise
            // buttons through the ViewLayerBind subscription. Clearing the id stops a later enter
            // from opening the dialog again.
            if (PageModel.TargetPlayerUnitId != null)
            {
                var unit = UnitService.Instance.GetUnit(PageModel.TargetPlayerUnitId.Value);
                selectedEntity = unit;
                SelectUnit(unit);
                // PlayerUnitId is nullable and .Value is taken, so the unit returned for the
                // target id must carry one.
                _unitList.Select(unit.PlayerUnitId.Value);
                await StatusRaisingOnClick();
                PageModel.StatusRaisingPanel.isPanel.Value = true;
                PageModel.TargetPlayerUnitId = null;
            }
            
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                statusRaisingButton.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                statusRaisingButton.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(-260, 6);

                statusRaisingDisableButton.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                statusRaisingDisableButton.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(-260, 6);

                abilityDisplayChangeButton.transform.localScale =
                    ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                abilityDisplayChangeButton.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(-440, 6);
            }

            // The label text here must match the texts set in the toggle handler in ViewLayerBind,
            // since both follow isNotDisplayAbility.
            if (!partyModel.isNotDisplayAbility)
            {
                abilityDisplayChangeText.text = "アビリティを\n表示する";
            }
            else
            {
                abilityDisplayChangeText.text = "アビリティを\n表示しない";
            }

            _unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
        }
        
        /// <summary>
        /// Every subscription is tied to this component with AddTo(this), so it is disposed
        /// together with the GameObject.
        /// </summary>
        protected override void ViewLayerBind(SceneModel model)
        {
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();

            PageModel.OnUnitParameterChanged.
                Subscribe((unit) =>
                {
                    // Unit changes can still arrive after page leave has dropped the list, and
                    // they are ignored then.
                    if(_unitList == null)
                    {
                        return;
                    }

                    // The selected unit is re-fetched from UnitService, so later raise checks and
                    // the dialog see the updated values.
                    if (selectedEntity != null && selectedEntity.PlayerUnitId == unit.PlayerUnitId)
                    {
                        selectedEntity = UnitService.Instance.GetUnit(unit.PlayerUnitId.Value);
                    }
                    
                    // リストの更新
                    var unitListViewData = _unitList.GetData(unit.PlayerUnitId.Value);
                    // The entry is looked up before RefreshUnitEntity so its view data can also be
                    // refreshed. If the unit has no entry, processing stops after the list
                    // refresh.
                    _unitList.RefreshUnitEntity(unit);

                    if (unitListViewData == null)
                    {
                        return;
                    }

                    unitListViewData.Refresh(unit);

                    // With no active filters the list is left as it is.
                    var filters = _listHeader.UnitFilterComponent.CurrentPlayerDataFilterTypes;
                    if (filters == null)
                    {
                        return;
                    }
                    
                    foreach (var playerDataFilterType in filters)
                    {
                        switch (playerDataFilterType)
                        {
                                // プラスフィルタは、リスト内情報が更新される可能性があるので適用し直し
                            case PlayerDataFilterType.PlusHPFilter:
                            case PlayerDataFilterType.PlusAttackFilter:
                                // Runs once per matching filter, so with both plus filters active
                                // the list is rebuilt twice.
                                RefreshUnitList();
                                break;
                        }
                    }
                }).
                AddTo(this);

            // Recomputes both raise buttons whenever the panel flag changes. While the panel is
            // open, both are hidden. Otherwise, exactly one shows, chosen by
            // IsPossibleUnitStatusRaising. With no selection, neither shows. The emitted value is
            // ignored in favour of reading isPanel.Value.
            PageModel.StatusRaisingPanel.isPanel.Subscribe(_dialog => 
            {
                statusRaisingButton.gameObject.SetActive(
                    !PageModel.StatusRaisingPanel.isPanel.Value &&
                    selectedEntity != null && 
                    IsPossibleUnitStatusRaising(selectedEntity));
                statusRaisingDisableButton.SetActive(
                    !PageModel.StatusRaisingPanel.isPanel.Value &&
                    selectedEntity != null && 
                    !IsPossibleUnitStatusRaising(selectedEntity));

            }).AddTo(this);
            

            // After a raise, the list is rebuilt and the entry whose PlayerUnitId text equals
            // TargetKey is highlighted again.
            PageModel.StatusRaisingPanel.OnStatusRaising.
                Subscribe(async (global::ViewLayer.StatusRaising.StatusRaisingId statusRaisingId) =>
                {
                    if (_unitList != null)
                    {
                        RefreshUnitList(statusRaisingId.TargetKey);
                    }
                }).
                AddTo(this);

            PageModel.StatusRaisingPanel.OnCloseDialog.
                Subscribe((_) =>
                {
                    // Only hides the dialog. _unitDialog is reset solely through the close
                    // callback passed in StatusRaisingOnClick.
                    if (_unitDialog != null)
                    {
                        _unitDialog.Hide();
                    }
                }).
                AddTo(this);


            statusRaisingButton.OnClick(async b =>
            {
                // isPanel is set before awaiting the deploy, so both raise buttons hide straight
                // away, even the first time when deployment takes a moment.
                this.PageModel.StatusRaisingPanel.isPanel.Value = true;
                await this.StatusRaisingOnClick();
            }, 0.5f);

            // Flips isNotDisplayAbility, sets the matching label, then reapplies the flag to the
            // list.
            abilityDisplayChangeButton.OnClick((b) =>
            {
                if (!partyModel.isNotDisplayAbility)
                {
                    partyModel.isNotDisplayAbility = true;
                    abilityDisplayChangeText.text = "アビリティを\n表示しない";
                }
                else
                {
                    partyModel.isNotDisplayAbility = false;
                    abilityDisplayChangeText.text = "アビリティを\n表示する";
                }
                _unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
            }, 0.5f);
        }
        
        /// <summary>
        /// Shows the dialog for whatever selectedEntity holds at that moment. The entry path in
        /// OnEnterViewLayerParts sets it before calling this.
        /// </summary>
        private async Task StatusRaisingOnClick()
        {
            
            if (null == this._unitDialog)
            {
                this._unitDialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartyStatusRaisingUnitDialog(this);
            }
            _unitDialog.Show(new PartyStatusRaisingDialog.ShowParameter(this.selectedEntity, () => this._unitDialog = null));
        }

        
        /// <summary>
        /// A null unit hides both raise buttons. Otherwise, exactly one becomes visible, depending
        /// on whether any stat can still be raised.
        /// </summary>
        private void SelectUnit(UnitEntity unit) 
        {  
            selectedEntity = unit;

            PageModel.UnitDetailPanel.Show(unit);  
            statusRaisingButton.gameObject.SetActive(unit != null && IsPossibleUnitStatusRaising(unit));
            statusRaisingDisableButton.SetActive(unit != null && !IsPossibleUnitStatusRaising(unit));
        }
        
        /// <summary>
        /// True while at least one of hit points, attack, defense or activity is below the limit
        /// UnitConfig gives for the unit's rarity. For example, if attack is one short of its limit
        /// and the other three are maxed, the result is still true. Once all four reach their
        /// limits, it is false. unit is read without a null check, so callers guard against null.
        /// </summary>
        private bool IsPossibleUnitStatusRaising(UnitEntity unit)
        {
            return  (unit.statusRaising.HitPointPlus.Value < UnitConfig.GetLimitStatusRaising(StatusRaisingType.HitPoint,  unit.Rarity)) ||
                    (unit.statusRaising.AttackPlus.Value < UnitConfig.GetLimitStatusRaising(StatusRaisingType.Attack,     unit.Rarity)) ||
                    (unit.statusRaising.DefensePlus.Value < UnitConfig.GetLimitStatusRaising(StatusRaisingType.Defense,  unit.Rarity)) ||
                    (unit.statusRaising.ActivityPlus.Value < UnitConfig.GetLimitStatusRaising(StatusRaisingType.Activity, unit.Rarity));
        }

        /// <summary>
        /// Drops the selection and rebuilds the list with nothing highlighted.
        /// </summary>
        protected void InitializeAllList()
        {
            selectedEntity = null;
            RefreshUnitList();
        }

        /// <summary>
        /// Rebuilds the whole list. It clears it, forces single selection, scrolls to the top and
        /// hides both raise buttons until an entry is clicked. The sort is the header's saved
        /// choice, stored under the runtime class name plus "_Unit", with rarity descending as the
        /// default. Every owned unit becomes an entry and is greyed out when no stat can be raised
        /// further. initialSelectionKey is compared with the PlayerUnitId text, so null highlights
        /// nothing.
        /// </summary>
        public void RefreshUnitList(string initialSelectionKey = null)
        {
            _unitList.Clear();
            _unitList.IsMultiSelectable = false;
            _unitList.ScrollToTop();

            statusRaisingButton.gameObject.SetActive(false);
            statusRaisingDisableButton.SetActive(false);

            var defaultSortType = _listHeader.UnitFilterComponent.GetCurrentSortType(
                this.GetType().Name + "_Unit",
                PlayerDataSortType.RarityDesc);
            
            ApplyUnitSort(defaultSortType);
            var units = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits();
            foreach (var unitListViewData in _unitList.InitializeUnits(units, WrapUnitListViewData.UsingSituationEnum.StatusRaising, false))
            {
                unitListViewData.SortType = defaultSortType;
                unitListViewData.ShowAsDisabled = !IsPossibleUnitStatusRaising(unitListViewData.Unit);
                // Clicking highlights the entry and makes it the selection, which also picks the
                // visible raise button.
                unitListViewData.OnClick = (viewData) =>
                {
                    _unitList.Select(viewData.Unit.PlayerUnitId.Value);
                    SelectUnit(viewData.Unit);
                };

                // The lock toggle and the SD display toggle are both handed to the page model's
                // ChangeUnitParamter.
                unitListViewData.OnChangeLockClick = (unit) =>
                {
                    this.PageModel.ChangeUnitParamter(unit);
                };

                unitListViewData.OnChangeSDDisplayClick = (unit) =>
                {
                    this.PageModel.ChangeUnitParamter(unit);
                };
                // pass KEY
                if (
                    (unitListViewData.Unit.PlayerUnitId).ToString() == initialSelectionKey
                )
                {
                    // Only highlights the entry. selectedEntity and the detail panel are left
                    // unchanged here.
                    _unitList.Select(unitListViewData.Unit.PlayerUnitId.Value);
                }
            }

            RefreshUnitListCounter();
        }

        /// <summary>
        /// Shows the list's count against the account's unit limit. It is skipped until the counter
        /// has been deployed.
        /// </summary>
        protected void RefreshUnitListCounter()
        {
            if (_listCounter != null)
            {
                _listCounter.Current = _unitList.Count;
                _listCounter.Max = GeServerAgent.ServerProvider.Model.LimitInfo.LimitInfo.UnitCountLimit;
            }
        }
    }
}

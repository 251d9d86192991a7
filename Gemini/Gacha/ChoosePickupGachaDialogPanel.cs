/*
 * Panel of the pickup-selection dialog. It builds the visible pickup unit list from server data
 * and keeps a hidden WrapUnitList as the source that filters work on. LoadChoosePickupUnitList
 * fetches the unit ids for the gacha and fills the hidden list sorted by rarity. It then pushes
 * that list's unit data to the visible list and sets up the filter widget once. Applying a filter
 * changes the hidden list and rebuilds the visible one from it. Clicking a unit opens a
 * confirmation dialog, which receives the gacha id, the unit id, the parent dialog's Hide and the
 * caller's completion action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// ピックアップガチャ ユニット選択ダイアログのパネル
    /// </summary>
    public class ChoosePickupGachaDialogPanel : DialogPanelBase<ChoosePickupGachaDialog, ChoosePickupGachaDialog.ShowParameterType>
    {
        /// <summary>
        /// 親の背景を透明にします。
        /// </summary>
        public override bool UseDialogFrame => true;

        [SerializeField] private RectTransform lineupScrollAreaRoot;
        [SerializeField] private Button closeButton;
        private GachaChoosePickupUnitList _gachaChoosePickupUnitList;
        private ListFilterForGachaComponent _listFilter;
        private WrapUnitList _unitList;
        public Action OnClickClose { get; set; }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (_gachaChoosePickupUnitList == null)
            {
                // The visible list is deployed once, sized to the scroll area's current width
                // truncated to whole pixels.
                _gachaChoosePickupUnitList = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaChoosePickupUnitList(this, new ListLayoutOption {Width = ( int ) lineupScrollAreaRoot.rect.width}, lineupScrollAreaRoot);
            }

            Bind();
        }

        protected override void OnPanelUndeploy()
        {
            _gachaChoosePickupUnitList = null;
            OnClickClose = null;
            _listFilter = null;
        }

        private void Bind()
        {
            // The callback is looked up when the button is clicked, not when it is bound, so a
            // null or later-assigned OnClickClose is handled.
            closeButton.OnClick(_ => OnClickClose?.Invoke());
        }

        /// <summary>
        /// ピックアップユニット一覧を取得して表示します
        /// </summary>
        public async Task LoadChoosePickupUnitList(ChoosePickupGachaDialog.ShowParameterType param)
        {
            //ユニットカード(データのみ)の取得
            var currentGachaChoosePickupUnitList = await GeServerAgent.ServerProvider.Model.Gacha.LoadChoosePickupUnitList(param.Gacha.GachaId);
            
            if (null == _unitList)
            {
                // Created once and reused on later loads. It is never shown; it only holds the
                // unit data that filtering works on.
                _unitList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployWrapUnitList(this, new ListLayoutOption());
            }

            _unitList.gameObject.SetActive(false);

            var ids = currentGachaChoosePickupUnitList.Select(currentGachaChoosePickupUnit => currentGachaChoosePickupUnit.unitId);
            // Negating the rarity turns the ascending OrderBy into highest-rarity-first. For
            // example, rarities 3, 5, 4 come out as 5, 4, 3.
            var unitEntities = UnitService.Instance.CreateEmptyUnitListForWrapUnitList(ids).OrderBy(unit => -( int ) unit.Rarity);
            // The view data returned here is what the visible list is built from, so both lists
            // start with the same order.
            var data = _unitList.InitializeUnits(unitEntities, WrapUnitListViewData.UsingSituationEnum.ChoosePickup, false);
            var unitViewDataList = data.Select(viewData => viewData.Unit);

            //オブジェクトの更新
            _gachaChoosePickupUnitList?.LoadChoosePickupUnitList(unitViewDataList.ToList());

            //リストフィルター生成
            if (null == _listFilter)
            {
                _ = transform;
                var listFilter = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListForGachaFilter(this
                    , new LayoutOption
                    {
                        MarginLeft = 390,
                        MarginTop = 60
                    }
                    , transform);
                _listFilter = listFilter;
                // Reset to the ChoosePickup filter set. The sort state is keyed by this class name
                // plus "_ChoosePickup", giving "ChoosePickupGachaDialogPanel_ChoosePickup".
                _listFilter.Reset(PlayerDataType.ChoosePickup);
                _listFilter.GetCurrentSortType(GetType().Name + "_ChoosePickup");
            }

            // Sorting is turned off, so the rarity order set above stays.
            _listFilter.SetInactiveSortButton();
            _listFilter.OnApplyFilters = ApplyUnitFilters;

            // Reassigned on every load, so the handler always uses the latest parameters.
            _gachaChoosePickupUnitList.OnClickUnit = async(unitEntity) =>
            {
                var confirmationDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployChoosePickupGachaConfirmationDialog(this);
                confirmationDialog.Show(new ChoosePickupGachaConfirmationDialog.ShowParameterType
                {
                    GachaId = param.Gacha.GachaId, UnitId = unitEntity.UnitId, ChoosePickupGachaDialogPanelHideAction = _parentDialog.Hide, CompleteAction = param.CompleteAction
                });
            };
        }

        protected void ApplyUnitFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            // The filter acts on the hidden list first. The visible list is then rebuilt from the
            // data that list now reports.
            _unitList.ApplyFilters(filters);
            LoadChoosePickupUnitList();
        }

        /// <summary>
        /// ピックアップユニット一覧を更新する
        /// </summary>
        private void LoadChoosePickupUnitList()
        {
            // Overload without parameters, used after filtering; it does not call the server
            // again.
            IEnumerable<WrapUnitListViewData> all = _unitList.GetAllData();
            var unitViewDataList = all.Select(data => data.Unit);

            //オブジェクトの更新
            _gachaChoosePickupUnitList?.LoadChoosePickupUnitList(unitViewDataList.ToList());
        }
    }
}

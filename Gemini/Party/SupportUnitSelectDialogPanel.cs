/*
 * Panel for choosing the active party's support units from all owned units. On each show,
 * CreateEditIcons seeds the chosen IDs from the current supports and collects the unit IDs already
 * used by supports and squads. It then builds and sorts the list, preselects the supports and
 * disables other copies of units in use. Clicks toggle a unit while enforcing the capacity and
 * one-per-unit-ID rules, keeping both sets and the list selection in step. OK saves the chosen IDs
 * for the active party, and only on success calls OnConfirm and hides.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using ServerProvider = GeServerAgent.ServerProvider;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Gemini.Party
{
    public class
        SupportUnitSelectDialogPanel : SelectedIconListDialogPanel<
            SupportUnitSelectDialog, SupportUnitSelectDialog.ShowParameter,
            UnitList, UnitIcon>
    {
        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private Button okButton;

        private WrapUnitList _unitList;
        private SupportUnitSelectDialog.ShowParameter _param;
        /// <summary>
        /// Player unit IDs currently chosen as supports, in the order added. OK saves these.
        /// </summary>
        private List<long> _supportPlayerUnitIds = new List<long>();
        /// <summary>
        /// Unit IDs, not player unit IDs, already taken by a chosen support or by a squad member.
        /// Another copy of any of these cannot be added.
        /// </summary>
        private HashSet<long> _partyUnitIds = new HashSet<long>();

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Deploy does nothing once the list exists, so the buttons are bound only the first
            // time.
            if (_unitList != null)
            {
                return;
            }

            SetTitle("サポートユニット選択");
            _unitList = await ListPrefabCache.Instance.DeployWrapUnitList(this, new ListLayoutOption
            {
                Width = (int) rectTransform.rect.width
            }, rectTransform);
            _unitList.IsSelectOrderVisible = true;
            _unitList.IsMultiSelectable = true;
            _unitList.SetExpeditionInfoAnimation(true);

            CancelAndOKButtonPush();
        }

        private void CancelAndOKButtonPush()
        {
            cancelButton.OnClick(button =>
            {
                _parentDialog.Hide();
            });
            okButton.OnClick(async button =>
            {
                try
                {
                    var activeParty = ServerProvider.Model.Party.ActivePartyNumber;
                    // The IDs are passed as a set, so any duplicates collapse to one.
                    var playerUnitIds = new HashSet<long>(_supportPlayerUnitIds);
                    await UnitService.Instance.SaveSupportUnits(activeParty, playerUnitIds);
                    // This is not reached when the save throws. The exception goes to the shared
                    // handler and the dialog stays open.
                    _param.OnConfirm();
                    _parentDialog.Hide();
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            });
        }

        public Task CreateEditIcons(SupportUnitSelectDialog.ShowParameter param)
        {
            _param = param;
            // The lists are cleared here, so a second call on the same panel starts from the
            // saved supports only.
            _supportPlayerUnitIds.Clear();
            _partyUnitIds.Clear();
            // Each saved support contributes both its player unit ID and its unit ID.
            foreach (var unit in ServerProvider.Model.Unit.GetActiveSupportUnits())
            {
                _supportPlayerUnitIds.Add(unit.PlayerUnitId.Value);
                _partyUnitIds.Add(unit.UnitId.Value);
            }

            var activeParty = ServerProvider.Model.Party.ActivePartyNumber;
            // Empty squad slots are skipped, as are IDs with no matching unit.
            foreach (var playerUnitID in PartyService.Instance.GetSquads(activeParty, false)
            .SelectMany(x => x.SquadPlayerUnitIds.Values).ToList())
            {
                if (playerUnitID == null)
                {
                    continue;
                }

                var unit = ServerProvider.Model.Unit.GetUnit(playerUnitID.Value);
                if (unit == null)
                {
                    continue;
                }

                _partyUnitIds.Add(unit.UnitId.Value);
            }

            var unitList = ServerProvider.Model.Unit.GetAllUnits();
            var dataList = _unitList.InitializeUnits(unitList, WrapUnitListViewData.UsingSituationEnum.SupportSelect);
            _unitList.ApplyMutipleSort(new[]
            {
                PlayerDataSortType.NameAsc,
                PlayerDataSortType.LevelDesc,
                PlayerDataSortType.IdAsc,
                PlayerDataSortType.RarityDesc,
            });
            // After sorting, each saved support is marked as selected in the list.
            foreach (var playerUnitID in _supportPlayerUnitIds)
            {
                _unitList.Select(playerUnitID);
            }

            var squadList = ServerProvider.Model.Party.GetSquads(ServerProvider.Model.Party.ActivePartyNumber);

            foreach (var data in dataList)
            {
                // Entries whose unit ID is in use are disabled unless they are a chosen support.
                // For example, a squad member with unit ID 7 disables every owned copy with unit
                // ID 7 except one chosen as a support, which stays clickable so it can be removed.
                if (_partyUnitIds.Contains(data.Unit.UnitId.Value) && !_supportPlayerUnitIds.Contains(data.Unit.PlayerUnitId.Value))
                {
                    data.ButtonIntertractable = false;
                }
                data.SetSquadInfo(squadList);
                data.OnClick = _data =>
                {
                    if (data.IsSelected)
                    {
                        _unitList.Unselect(data.Unit.PlayerUnitId.Value);
                        // Removing a support also drops its unit ID from the used set, which
                        // UpdateButtons then reads.
                        if (_supportPlayerUnitIds.Contains(data.Unit.PlayerUnitId.Value))
                        {
                            _supportPlayerUnitIds.Remove(data.Unit.PlayerUnitId.Value);
                            if (_partyUnitIds.Contains(data.Unit.UnitId.Value))
                            {
                                _partyUnitIds.Remove(data.Unit.UnitId.Value);
                            }
                        }
                    }
                    else
                    {
                        // Capacity is checked against the list's selected count before adding.
                        // With a capacity of 3 and 3 selected, a fourth click shows a message and
                        // changes nothing.
                        if (PartyService.Instance.GetSupportUnitCapacity() <= _unitList.SelectedCount)
                        {
                            this.SceneModel.View.ShowMessageDialog("確認", "設定されているサポートメンバーが最大です。",
                                () => { });
                            return;
                        }
                        // A unit ID already in use blocks adding another copy of that unit.
                        if (_partyUnitIds.Contains(data.Unit.UnitId.Value))
                        {
                            this.SceneModel.View.ShowMessageDialog("確認", "同じユニットはパーティに１人までしか編成できません。",
                            () => { });
                            return;
                        }
                        _unitList.Select(data.Unit.PlayerUnitId.Value);
                        _supportPlayerUnitIds.Add(data.Unit.PlayerUnitId.Value);
                        _partyUnitIds.Add(data.Unit.UnitId.Value);
                    }
                    // Runs after either branch to refresh the other copies of the clicked unit.
                    UpdateButtons(data, dataList);
                };
            }

            return Task.CompletedTask;
        }

        protected void UpdateButtons(WrapUnitListViewData data,
            IEnumerable<WrapUnitListViewData> data_list)
        {
            // Only entries sharing the clicked unit's unit ID are touched, and the clicked entry
            // keeps its state. Each other copy is enabled only when its unit ID is absent from the
            // used set.
            var list = data_list.ToList().FindAll(it => it.Unit.UnitId == data.Unit.UnitId);
            foreach (var viewData in list)
            {
                if (data.Unit.PlayerUnitId != viewData.Unit.PlayerUnitId)
                {
                    viewData.ButtonIntertractable = !_partyUnitIds.Contains(viewData.Unit.UnitId.Value);
                }
            }
        }

        protected override void OnPanelUndeploy()
        {
            // Clearing the list lets the next deploy build and bind again.
            _unitList = null;
        }
    }
}

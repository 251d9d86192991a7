/*
 * Builds and drives the party edit panel. OnDeploy creates one squad panel per squad of the active
 * party, placed side by side, plus a list header, a party pager, a party name display and a hidden
 * support unit list. It then wires drag and drop between squad member icons and binds everything
 * through PartyPanelBinder. A drop exchanges two slots via the server model, saves the result to
 * the guest squads or the party, and writes the reloaded squads back into PartyEditModel.Squads.
 * SwitchMode and ChangePanelMode decide which parts are visible, and the support list is rebuilt
 * from the active support units and the temple level.
 */
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Party;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    public class PartyPanel : DeployableComponentBase
    {
        [SerializeField] SquadPanel squadPanelPrefab;
        [SerializeField] RectTransform squadsArea;

        // unit list dialog
        [SerializeField] UnitIconListDialog unitIconListDialogPrefab;

        #region Header and Pager
        private ListHeader _listHeader;
        private Pager _pager;
        /// <summary>
        /// Forwarded from every squad panel's member icon click; while null, clicks are ignored.
        /// </summary>
        public Action<SquadEntity, int, UnitEntity> OnSquadMemberIconClick;
        private Mode _panelMode;
        #endregion

        // 部隊名
        [SerializeField] PartyNameComponent partyNameComponentPrefab;        
        private PartyNameComponent _partyNameComponent;

        #region Support Unit list
        [SerializeField] SupportUnitList supportUnitListPrefab;
        private SupportUnitList _supportUnitList;
        #endregion

        [SerializeField] SupportUnitSelectDialog supportUnitSelectDialogPrefab;

        // squads
        private List<SquadPanel> _squadPanels = new List<SquadPanel>();
        /// <summary>
        /// Forwarded from every squad panel's guardian click, with that panel's squad number.
        /// </summary>
        public Action<GuardianEntity, SquadEntity, int> GuardianPanelOnClick;
        /// <summary>
        /// Raised with the destination squad number when a drop in party mode leaves that squad
        /// with a different, non-null leader.
        /// </summary>
        public Action<int> OnLeaderChange;

        public override bool UseFrameWindow { get { return true; } }
        public List<SquadPanel> SquadPanels { get { return this._squadPanels; } }

        public async override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than the default aspect, the whole panel is scaled and moved to a
            // fixed position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector3(-495, 40, 0));
            }

            var model = this.SceneModel.FindModel<PartyPageModel>();
            var editModel = model.PartyEditModel;

            // Squad panels are built only while the list is empty; OnUndeploy clears it, so the
            // next OnDeploy builds them again.
            if (this._squadPanels.Count <= 0)
            {
                int i = 0;
                // Each panel is offset by the prefab width times its index, so panels sit side by
                // side. With a 200-wide prefab, squads 0, 1 and 2 start at 0, 200 and 400.
                int noramlX = (int)this.squadPanelPrefab.GetComponent<RectTransform>().sizeDelta.x;
                int partyNumber = GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber;

                editModel.Party.Value = GeServerAgent.ServerProvider.Model.Party.GetParty(partyNumber);
                var squads = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNumber, true);
                while (i < squads.Count)
                {
                    var squad = squads[i];
                    // Deploys are awaited one at a time, so _squadPanels keeps the same order as
                    // squads.
                    var squadModel = await this.squadPanelPrefab.Deploy<SquadPanel>(
                        this.squadPanelPrefab, this,
                        new LayoutOption { MarginLeft = noramlX * i, MarginTop = 0 },
                        parentTransform: this.squadsArea.transform);
                    squadModel.Refresh(squad, Mode.MemberUnits);
                    // These callbacks read this panel's public actions at click time, so handlers
                    // assigned after deploy still receive the clicks.
                    squadModel.OnMemberIconClick = (SquadEntity squadEntity, int slotNumber, UnitEntity unitEntity) =>
                   {
                       if (this.OnSquadMemberIconClick != null)
                           this.OnSquadMemberIconClick(squadEntity, slotNumber, unitEntity);
                   };

                    squadModel.GuardianPanelOnClick = (GuardianEntity _selectedGuardian, SquadEntity _selectedSquad, int squadNumber) =>
                    {
                        if (this.GuardianPanelOnClick != null)
                            this.GuardianPanelOnClick(_selectedGuardian, _selectedSquad, squadNumber);

                    };

                    // A formation change redraws only the panel that raised it, in member unit
                    // mode.
                    squadModel.OnSquadBattleFormationChange = (_squadPanel, squadEntity) =>
                    {
                        _squadPanel.Refresh(squadEntity, Mode.MemberUnits);
                    };

                    this._squadPanels.Add(squadModel);
                    i++;
                }
            }

            if (null == this._listHeader)
            {
                _listHeader = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployListHeader(this, new LayoutOption { MarginLeft = 32, MarginTop = 35 });
            }

            if (null == this._supportUnitList)
            {
                // Deployed hidden; ChangePanelMode shows it only in Support mode.
                _supportUnitList = await supportUnitListPrefab.Deploy<SupportUnitList>(supportUnitListPrefab, this, new ListLayoutOption
                {
                    UseCenterAnchor = true,
                    MarginLeft = 32,
                    MarginTop = 0,
                    Width = 1050,
                    Height = 312
                });

                _supportUnitList.gameObject.SetActive(false);
                _supportUnitList.SetEmptyText("サポートユニットが編成されていません");
                InitializeSupportUnits();
            }

            if (null == this._pager)
            {
                _pager = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployPager(
                    this,
                    new LayoutOption { MarginLeft = 510, MarginTop = 35 });

                // Resets the active party to the first one before the pager shows it.
                GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = 1;

                // ずっと12パーティ表示（12個の切り替えは共通プレハブなのでここで表示を制御）
                this._pager.MaxPage = 12;
                // Page numbers are used directly as party numbers. Switching page updates the name
                // display, reloads the squads into the model and rebuilds the support list.
                this._pager.OnPageChange = async (int page) =>
                {
                    GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = page;
                    this._partyNameComponent?.Show(page);
                    editModel.RefreshSquads();
                    this.InitializeSupportUnits();

                };
                this._pager.CurrentPage = GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber;
            }

            if (null == this._partyNameComponent)
            {
                this._partyNameComponent = await partyNameComponentPrefab.Deploy<PartyNameComponent>(partyNameComponentPrefab, this, new LayoutOption { MarginLeft = 882, MarginTop = 35 });

                // The name display also starts on party 1, matching the pager.
                GeServerAgent.ServerProvider.Model.Party.ActivePartyNumber = 1;
                this._partyNameComponent.Show(1);
            }

            // Every member icon of every squad panel is registered as both a drag source and a
            // drop target, so units can move within a squad or between squads.
            DragAndDropSystem system = this.GetComponent<DragAndDropSystem>();
            foreach (var squadPanel in this._squadPanels)
            {
                // These copies are captured by the closures below, so each handler refers to its
                // own panel and icon.
                var selfSquadPanel = squadPanel;

                foreach (var iconPanel in squadPanel.SquadPanelIcons)
                {
                    var selfSquadPanelIcon = iconPanel;
                    var dragComponent = selfSquadPanelIcon.DragComponent;
                    var dropToComponent = selfSquadPanelIcon.DropToComponent;

                    system.AddDragable(dragComponent);
                    system.AddDropTo(dropToComponent);
                    dragComponent.EvCustomGetDraggingAvatar = (prefab) =>
                    {
                        // An empty slot produces no avatar, so there is nothing to drag.
                        if (selfSquadPanelIcon.UnitIcon == null || selfSquadPanelIcon.UnitIcon.UnitIconImage.sprite == null)
                        {
                            return null;
                        }

                        GameObject go = new GameObject("DraggingAvatar");
                        go.layer = this.gameObject.layer;
                        RectTransform rect = go.AddComponent<RectTransform>();

                        rect.SetParent(system.transform, false);
                        // The avatar is half the icon size, parented to the drag system and not a
                        // raycast target, so it does not block hits on the drop targets beneath
                        // the pointer.
                        rect.sizeDelta = selfSquadPanelIcon.UnitIcon.GetComponent<RectTransform>().rect.size * 0.5f;
                        var image = go.AddComponent<Image>();
                        image.sprite = selfSquadPanelIcon.UnitIcon.UnitIconImage.sprite;
                        image.raycastTarget = false;
                        return go;
                    };


                    dragComponent.EvOnEndDragWithDrop = async (DraggingStatus status) =>
                    {
                        try
                        {
                            // A drag from an empty slot ends without changes.
                            if (selfSquadPanelIcon.UnitIcon == null || selfSquadPanelIcon.UnitIcon.UnitIconImage.sprite == null)
                            {
                                return;
                            }

                            var sourceSquad = selfSquadPanel.Model.Squad.Value;

                            var sourceSquadNumber = sourceSquad.SquadNumber;
                            var sourceSlotNumber = selfSquadPanelIcon.SlotNumber;
                            var sourceUnit = selfSquadPanelIcon.UnitEntity;

                            var partyNumber = sourceSquad.PartyNumber;

                            // The drop target is found by walking up from the hovered element to
                            // its SquadPanelIcon, and from there to the SquadPanel that holds it.
                            SquadPanelIcon dropTo = status.HoverElement.ElementTransform.GetComponentInParent<SquadPanelIcon>();
                            var dropToSlotNumber = dropTo.SlotNumber;
                            SquadPanel dropToSquadPanel = dropTo.GetComponentInParent<SquadPanel>();
                            SquadEntity dropToSquad = dropToSquadPanel.Model.Squad.Value;
                            var dropToSquadNumber = dropToSquad.SquadNumber;
                            var dropToUnit = dropTo.UnitEntity;

                            // Dropping a unit back onto its own slot changes nothing.
                            if (dropToSquad.Key == sourceSquad.Key && dropToSlotNumber == sourceSlotNumber)
                            {
                                return;
                            }

                            var currentTab = model.TabMenu.CurrentTab;

                            if (currentTab == PartyTabType.GuestEdit && sourceSquadNumber != dropToSquadNumber)
                            {
                                // 客将では、部隊を跨いでのユニット移動は現状出来ないのでreturn
                                return;
                            }

                            // Exchanges the two slots through the server model. The returned
                            // squads are what gets saved, and an empty list is treated as a
                            // refused exchange.
                            var squads = GeServerAgent.ServerProvider.Model.Party.ExchangeSquadViewUnits(
                                sourceSquad, sourceSlotNumber,
                                dropToSquad, dropToSlotNumber);

                            if (squads.Count == 0)
                            {
                                // 1パーティー目の1部隊は必ず配置が編成されているように、入れ替え時最大1體空にできるので、
                                // 空になった場合は弾く
                                SceneModel.View.ShowMessageDialog("編成", "第１パーティーの第１部隊は必ずユニットを編成してください", null, null);
                                return;
                            }

                            // In guest edit, the guest squads are saved and then reloaded by squad
                            // number into slot n - 1. The destination slot is written only when it
                            // belongs to another squad.
                            if (currentTab == PartyTabType.GuestEdit)
                            {
                                // 客将をDBに保存
                                await GeServerAgent.ServerProvider.Model.GuestSquad.SaveGuestSquads(squads);
                                editModel.Squads[sourceSquadNumber - 1].Value = GeServerAgent.ServerProvider.Model.GuestSquad.GetGuestSquad(sourceSquadNumber);
                                if (dropToSquad.Key != sourceSquad.Key)
                                {
                                    editModel.Squads[dropToSquadNumber - 1].Value = GeServerAgent.ServerProvider.Model.GuestSquad.GetGuestSquad(dropToSquadNumber);
                                }
                            }
                            else
                            {
                                // The destination's leader is read before saving so that it can be
                                // compared with the saved one.
                                var beforeLeader = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNumber, true)[dropToSquadNumber - 1].LeaderPlayerUnitId;

                                // 正常に編成が取れていれば、正しい LeaderPlayerUnitId がセットされている前提
                                // 保存
                                var squadDict = squads.ToDictionary((SquadEntity e) => { return e.Key; }, (SquadEntity e) => { return e; });
                                await GeServerAgent.ServerProvider.Model.Party.SaveSquads(sourceSquad.PartyNumber, squadDict);

                                // Squads are reloaded after saving, so the model receives the
                                // stored state rather than the exchange result.
                                var savedSquads = GeServerAgent.ServerProvider.Model.Party.GetSquads(partyNumber, true);

                                editModel.Squads[sourceSquadNumber - 1].Value = savedSquads[sourceSquadNumber - 1];
                                if (dropToSquad.Key != sourceSquad.Key)
                                {
                                    editModel.Squads[dropToSquadNumber - 1].Value = savedSquads[dropToSquadNumber - 1];
                                }

                                var afterLeader = savedSquads[dropToSquadNumber - 1].LeaderPlayerUnitId;
                                // A null leader after saving never raises OnLeaderChange. For
                                // example, leader A replaced by B raises it with the destination
                                // number, while an unchanged leader does not.
                                if (afterLeader != null)
                                {
                                    if (beforeLeader != afterLeader)
                                    {
                                        this.OnLeaderChange?.Invoke(dropToSquadNumber);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception from the lookups, the exchange or the awaited saves is
                            // passed to ExceptionHandler instead of escaping the async handler.
                            SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                        }
                    };
                }
            }

            // Needs the header, pager and name component created above.
            this.SwitchMode(editModel.ViewMode.Value);

            // ここでMVC組む前に済ませる
            PartyPanelBinder panelBinder = new PartyPanelBinder(this, model, this._squadPanels, this._listHeader);
            panelBinder.Bind();
            // Loads the squads for the current ViewMode into the model once the binder is in
            // place.
            editModel.RefreshSquads();
        }

        public override void OnUndeploy()
        {
            // Dropping the header, pager and squad panels makes the next OnDeploy create them
            // again.
            _listHeader = null;
            _pager = null;
            _squadPanels.Clear();
        }

        public void SwitchMode(PartyEditModel.PartyEditMode mode)
        {
            // Needs _listHeader, _pager and _partyNameComponent, which OnDeploy creates.
            switch (mode)
            {
                // Party mode offers Unit, Guardian and Support header buttons and shows the pager
                // and party name.
                case PartyEditModel.PartyEditMode.Party:
                    {
                        var buttonNames = new ListHeader.ButtonType[]
                    {
                            ListHeader.ButtonType.Unit,
                            ListHeader.ButtonType.Guardian,
                            ListHeader.ButtonType.Support,
                    };
                        _listHeader.Initialize(buttonNames);

                        this._pager.gameObject.SetActive(true);
                        this._partyNameComponent.gameObject.SetActive(true);
                    }
                    break;

                // Guest mode drops the Support button and hides the pager and party name.
                case PartyEditModel.PartyEditMode.Guest:
                    {
                        var buttonNames = new ListHeader.ButtonType[]
                    {
                            ListHeader.ButtonType.Unit,
                            ListHeader.ButtonType.Guardian,
                    };
                        _listHeader.Initialize(buttonNames);

                        this._pager.gameObject.SetActive(false);
                        this._partyNameComponent.gameObject.SetActive(false);
                    }
                    break;

            }
        }

        public void ChangePanelMode(Mode panelMode)
        {
            // Each squad panel's model converts to the new mode. The squads area and the support
            // list are never shown together: the squads are shown for every mode except Support.
            _panelMode = panelMode;
            foreach (var squadPanel in this._squadPanels)
            {
                squadPanel.Model.SetConvertedMode(panelMode);
            }

            squadsArea.gameObject.SetActive(panelMode != Mode.Support);
            _supportUnitList?.gameObject.SetActive(panelMode == Mode.Support);
        }

        /// <summary>   
        /// 自分のシーンが表示に戻ってきたタイミングで、表示している部隊の総合力を再表示するお願いをする。
        /// </summary>
        public void RefreshTotalPower()
        {
            foreach (var squadPanel in this._squadPanels)
            {
                squadPanel.RefreshTotalPower();
            }
        }

        public async Task ViewSupportUnitIconList()
        {
            // A new dialog is deployed on each call, and confirming it rebuilds the support list.
            var dialog = await DialogComponentBase<SupportUnitSelectDialog.ShowParameter>.DeployAsDialog<SupportUnitSelectDialog>(this.supportUnitSelectDialogPrefab, this, null, null);
            dialog.Show(new SupportUnitSelectDialog.ShowParameter
            {
                OnConfirm = () =>
                {
                    InitializeSupportUnits();
                }
            });
        }

        /// <summary>
        /// Rebuilds from scratch: clear, regenerate every slot, then set single selection and
        /// scroll to the top.
        /// </summary>
        public void InitializeSupportUnits()
        {
            _supportUnitList?.Clear();
            GenerateSupportUnitFrame();
            _supportUnitList.IsMultiSelectable = false;
            _supportUnitList.ScrollToTop();
        }

        /// <summary>
        /// Number of support slots shown: 8 up to temple level 5, then one more per level. Level 6
        /// gives 9 slots and level 10 gives 13.
        /// </summary>
        private int FreedSupportUnitFrame()
        {
            int templeLevel = HeadQuarterService.Instance.GetTempleLevel();
            if (templeLevel >= 6)
            {
                return 8 + templeLevel - 5;
            }
            return 8;
        }

        /// <summary>
        /// Slot i shows the i-th active support unit, or nothing when there are fewer units than
        /// slots.
        /// </summary>
        private void GenerateSupportUnitFrame()
        {
            var supportUnits = GeServerAgent.ServerProvider.Model.Unit.GetActiveSupportUnits();

            int formableLevel = PartyService.Instance.GetSupportUnitCapacity();

            // FreedSupportUnitFrame is evaluated on every pass of the loop.
            for (int i = 0; i < FreedSupportUnitFrame(); i++)
            {
                UnitEntity targetUnit = null;
                if (i < supportUnits.Count)
                {
                    targetUnit = supportUnits[i];
                }

                // Slots below the capacity are Open. With capacity 9, indices 0 to 8 are Open,
                // index 9 is decided by the next branch, and indices 10 and up are Locked.
                var iconState = SupportIcon.State.Open;
                if (i == formableLevel)
                {
                    // The first slot past capacity is unlockable only when PartyService allows it;
                    // otherwise it is Locked.
                    iconState = PartyService.Instance.IsUnlockableSupportUnitCapacity() ? SupportIcon.State.Unlockable : SupportIcon.State.Locked;
                }
                else if (i > formableLevel)
                {
                    iconState = SupportIcon.State.Locked;
                }

                // Slot numbers passed to the list are 1-based.
                SupportIcon icon = _supportUnitList.AddIcon(i + 1, targetUnit, iconState);
                if (icon.UnitIcon != null)
                {
                    // The expedition marker follows the unit's own flag.
                    icon.UnitIcon.ShowExpedition(targetUnit.existExpeditionForUnit);
                }

                // Computed per slot and captured by that slot's click handler, so each dialog
                // names the temple level for its own slot number.
                int templeLevelUnlockKey = PartyService.Instance.GetRequiredTempleLevelForSupportUnitCapacity(i + 1);

                icon.OnClick = async (int _slotCount, UnitEntity _unit, SupportIcon _icon, SupportIcon.State state) =>
                {
                    // Open slots open the selection dialog. Locked and Unlockable slots only show
                    // the required temple level, and Unlockable adds a second line in red.
                    switch (state)
                    {
                        case SupportIcon.State.Open:
                            await ViewSupportUnitIconList();
                            break;

                        case SupportIcon.State.Locked:
                            this.SceneModel.View.ShowMessageDialog("確認", string.Format("神殿Lvを{0}にすることで解放できます。", templeLevelUnlockKey), () => { return; }, null);
                            break;

                        case SupportIcon.State.Unlockable:
                            FlowText message = new FlowText();
                            message.AddTextLine(string.Format("神殿Lvを{0}にすることで解放できます。", templeLevelUnlockKey), 20);
                            message.AddLineFeed();
                            message.AddTextLine(string.Format("※現在神殿Lvを{0}にすることが可能です。", templeLevelUnlockKey), 20, color: Color.red);
                            this.SceneModel.View.ShowMessageDialog("確認", message, () => { return; }, null);
                            break;
                    }
                };
            }
        }

        public void RefreshSquadUnits(UnitEntity unit)
        {
            foreach (var panel in this._squadPanels)
            {
                // Each squad panel is asked to redraw the given unit.
                panel.RefreshUnit(unit);
            }
        }

        public void RefreshSupportUnits(UnitEntity unit)
        {
            // Does nothing before the list is deployed; otherwise the whole list is rebuilt,
            // whatever unit was passed.
            if (this._supportUnitList == null) return;
            InitializeSupportUnits();
        }
    }
}

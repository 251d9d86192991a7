/*
 * Drives an enhancement screen with four tabbed lists: units, guardians, accessories and weapons.
 * Each list shows only entries that can still be enhanced. Clicking an entry stores it in
 * selectedEntity, shows it in the matching detail panel and switches between the active and
 * disabled enhance buttons. The enhance button opens a shared dialog that is built once and
 * reused. Page-model streams report enhancements and equipment or parameter changes, and the
 * handlers rebuild the affected lists so rows and selection stay current. Switching tabs clears
 * the selection on all four lists, so selectedEntity always matches the list of the active tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;

namespace Gemini.Party
{
    /// <summary>
    /// Enhancement view layer. The base class supplies the lists, the header and the page model,
    /// and this class fills the lists and responds to selection.
    /// </summary>
    public class PartyEnhanceViewLayer : BaseListViewLayer
    {
        [SerializeField] private UnityEngine.UI.Button enhanceButton;
        [SerializeField] private GameObject enhanceDisableButton;
        [SerializeField] private GameObject enhanceCampaign;
        [SerializeField] private Text enhanceCampaignText;
        [SerializeField] private Button skillEnhanceButton;
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.PartyEnchant1;
        protected override GeServerAgent.Model.Entity.Define.UiSceneType? MySceneType => GeServerAgent.Model.Entity.Define.UiSceneType.PartyEnhance;

        protected override GeServerAgent.Model.Entity.Define.DestinationPageType MyPageType => GeServerAgent.Model.Entity.Define.DestinationPageType.PartyEnhance;

        /// <summary>
        /// The entry currently picked on the active tab: a unit, guardian or accessory, or null.
        /// IsPossibleEnhance casts it by tab type, so it must be reset whenever the tab changes, or
        /// the cast throws InvalidCastException.
        /// </summary>
        private IEnhanceableEntity selectedEntity = null;

        protected ListHeader.ButtonType ActiveButtonType => _listHeader.ActiveButtonType;

        /// <summary>
        /// Created on demand by the skill button. It is set to null whenever the unit dialog is
        /// opened for a unit, so OnCloseDialog only hides the dialog that was opened last.
        /// </summary>
        PartyEnhanceSkillMedalDialog _skillMedalDialog;

        /// <summary>
        /// Deployed lazily by EnhanceOnClick and reused after that. The unit-tab close callback and
        /// the skill button set it back to null, so the next open deploys a fresh instance.
        /// </summary>
        PartyEnhanceUnitDialog _unitDialog;

        [SerializeField] private AccessoryIconListDialog accessoryIconListDialogPrefab;
        [SerializeField] private GuardianIconListDialog guardianIconListDialogPrefab;
        [SerializeField] private Button abilityDisplayChangeButton;
        [SerializeField] private Text abilityDisplayChangeText;

        /// <summary>
        /// Runs on entry to the layer. It applies any pending target unit, then the wide-screen
        /// layout, then the ability-display label.
        /// </summary>
        protected override async Task OnEnterViewLayerParts()
        {
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();

            // A target unit id set by another page means the layer opens straight into that unit's
            // enhancement. The id is cleared afterwards so re-entering the layer does not open the
            // dialog again.
            if (this.PageModel.TargetPlayerUnitId != null)
            {
                var unit = UnitService.Instance.GetUnit((long)this.PageModel.TargetPlayerUnitId);
                selectedEntity = unit;
                SelectUnit(unit);
                _unitList.Select(unit.PlayerUnitId.Value);
                await EnhanceOnClick();
                // The panel flag is raised only after the dialog has opened. The isPanel
                // subscription then hides both enhance buttons while the panel is open.
                PageModel.EnhancePanel.isPanel.Value = true;
                this.PageModel.TargetPlayerUnitId = null;
            }

            // On screens wider than the default aspect, the enhance, disabled and ability-toggle
            // buttons are scaled and moved. The enhance and disabled buttons share one position
            // because only one of them is ever visible.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                enhanceButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                enhanceButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-260, 6);
                enhanceDisableButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                enhanceDisableButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-260, 6);
                
                
                abilityDisplayChangeButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                abilityDisplayChangeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-440, 6);
            }
            // The label names the action the toggle will perform, not the current state. When
            // abilities are shown, the label offers to hide them, and the reverse.
            if (partyModel.isNotDisplayAbility == false)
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
        /// Wires every page-model stream and button for this layer. Each subscription is tied to
        /// the component with AddTo, so it ends with the component.
        /// </summary>
        protected override void ViewLayerBind(SceneModel model)
        {
            base.ViewLayerBind(model);

            var partyModel = this.SceneModel.FindModel<PartyPageModel>();
            // When a unit's parameters change, a stale selected UnitEntity is replaced with a
            // fresh copy and the row is refreshed in place.
            PageModel.OnUnitParameterChanged.Subscribe(u =>
            {
                if (_unitList != null)
                {
                    if (selectedEntity is UnitEntity selectedUnit && selectedUnit.PlayerUnitId == u.PlayerUnitId)
                    {
                        selectedEntity = UnitService.Instance.GetUnit(u.PlayerUnitId);
                    }
                    var foundData = _unitList.GetData(u.PlayerUnitId);
                    var sort = false;
                    _unitList.RefreshUnitEntity(u);
                    if (foundData != null)
                    {
                        foundData.Refresh(u);
                        // The whole list is rebuilt only when an active filter checks uncap count
                        // or burst-medal level, because a changed unit may no longer match it. For
                        // example, with UncapCountEqual3 active, a unit going from 3 to 4 uncaps
                        // must drop out. The sort flag stops the loop after the first rebuild.
                        foreach (var filterType in _listHeader.UnitFilterComponent.CurrentPlayerDataFilterTypes ?? Array.Empty<PlayerDataFilterType>())
                        {
                            if (sort)
                            {
                                break;
                            }
                            switch (filterType)
                            {
                                case PlayerDataFilterType.UncapCountEqual3:
                                case PlayerDataFilterType.UncapCountEqual4:
                                case PlayerDataFilterType.BurstMedalLevelEqual4:
                                case PlayerDataFilterType.BurstMedalLevelEqual5:
                                    sort = true;
                                    RefreshUnitList();
                                    break;
                            }
                        }
                    }
                }
            }).AddTo(this);

            // Both enhance buttons are hidden while the enhance panel is open or nothing is
            // selected. Otherwise the active button shows when the selection can still be
            // enhanced, and the disabled button shows when it cannot.
            PageModel.EnhancePanel.isPanel.Subscribe(_dialog =>
            {
                enhanceButton.gameObject.SetActive(!PageModel.EnhancePanel.isPanel.Value && selectedEntity != null && IsPossibleEnhance());
                enhanceDisableButton.SetActive(!PageModel.EnhancePanel.isPanel.Value && selectedEntity != null  && !IsPossibleEnhance());
            }).AddTo(this);


            // After an enhancement, only the list of the enhanced type is rebuilt. The target key
            // is passed so the same entry is selected again and its detail panel is refreshed.
            // Weapons use the accessory rebuild with isAccessory set to false.
            PageModel.EnhancePanel.OnEnhance.Subscribe(async enhancementId =>
            {
                switch (enhancementId.EnhanceTargetType)
                {
                    case EnhanceTargetType.Unit:
                        if (_unitList != null)
                        {
                            RefreshUnitList(enhancementId.TargetKey);
                        }
                        break;

                    case EnhanceTargetType.Accessory:
                        if (_accessoryList != null)
                        {
                            RefreshAccessoryList(enhancementId.TargetKey, true);
                        }
                        break;

                    case EnhanceTargetType.Guardian:
                        if (_guardianList != null)
                        {
                            await RefreshGuardianList(enhancementId.TargetKey);
                        }
                        break;

                    case EnhanceTargetType.Weapon:
                        if (_weaponList != null)
                        {
                            RefreshAccessoryList(enhancementId.TargetKey, false);
                        }
                        break;

                    default:
                        break;
                }
            }).AddTo(this);

            // Hides whichever dialog reference is still held. The other one was set to null when
            // this one was opened.
            PageModel.EnhancePanel.OnCloseDialog.Subscribe(_ =>
            {
                if(_unitDialog != null)
                {
                    _unitDialog.Hide();
                }
                if(_skillMedalDialog != null)
                {
                    _skillMedalDialog.Hide();
                }
            }).AddTo(this);

            enhanceButton.OnClick(async _ =>
            {
                PageModel.EnhancePanel.isPanel.Value = true;
                await EnhanceOnClick();
            });

            // Opens the skill-medal dialog for the selected entity, cast to UnitEntity. The cast
            // throws if a non-unit is selected.
            skillEnhanceButton.OnClick(async _ =>
            {
                _unitDialog = null;
                _skillMedalDialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartyEnhanceSkillMedalDialog(this);
                _skillMedalDialog.Show(new PartyEnhanceSkillMedalDialog.ShowParameter((GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity)selectedEntity));
            });

            // Lets other code call a public method of this layer by name. Only an exact
            // PartyEnhanceInvokeMethodInfo passes the filter, not a subclass. ObjectType, when
            // present, is passed as the single argument, and otherwise no arguments are passed. A
            // name that matches no public method is silently ignored.
            PageModel.OnInvokeMethod.Where(arg => arg.GetType() == typeof(PartyEnhanceInvokeMethodInfo)).Subscribe((arg) =>
            {
                if (arg == null) return;
                MethodInfo info = this.GetType().GetMethod(arg.MethodName);
                info?.Invoke(this, arg.ObjectType != null ? new object[] { arg.ObjectType } : null);
            }).AddTo(this);

            // A unit's equipment changed. The unit row is refreshed and the unit list rebuilt, and
            // then both the accessory and the weapon lists are rebuilt without a selection,
            // because either one may have changed owner.
            PageModel.OnUnitAccessoryChanged.Subscribe(u =>
            {
                if (_unitList != null)
                {
                    var foundData = _unitList.GetData(u.PlayerUnitId);
                    if (foundData != null)
                    {
                        foundData.Refresh(u);
                        RefreshUnitList();
                    }
                }

                if (_accessoryList != null)
                {
                    RefreshAccessoryList(null, true);
                }

                if (_weaponList != null)
                {
                    RefreshAccessoryList(null, false);
                }
            }).AddTo(this);

            // If the accessory belongs to a unit, that unit's row is refreshed from a freshly
            // fetched UnitEntity. Both accessory lists are rebuilt in every case.
            PageModel.OnAccessoryChanged.Subscribe(acc =>
            {
                if (_unitList != null)
                {
                    if (acc.PlayerUnitId != null)
                    {
                        var foundData = _unitList.GetData((long)acc.PlayerUnitId);
                        if (foundData != null)
                        {
                            var unit = UnitService.Instance.GetUnit(acc.PlayerUnitId.Value);
                            foundData.Refresh(unit);
                            RefreshUnitList();
                        }
                    }
                }

                if (_accessoryList != null)
                {
                    RefreshAccessoryList(null, true);
                }

                if (_weaponList != null)
                {
                    RefreshAccessoryList(null, false);
                }

            }).AddTo(this);

            // Flips the shared PartyPageModel flag and applies it to the unit list, so the choice
            // persists across tabs and re-entries of the layer.
            abilityDisplayChangeButton.OnClick((sender) =>
            {
                if (partyModel.isNotDisplayAbility == false)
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
            });

        }


        /// <summary>
        /// Decides from the active tab whether selectedEntity can still be enhanced. Units use
        /// IsPossibleUnitEnhance, and guardians, accessories and weapons are enhanceable until they
        /// reach their max plus value. Any other tab gives false.
        /// </summary>
        bool IsPossibleEnhance()
        {
            switch (_listHeader.ActiveButtonType)
            {
                case ListHeader.ButtonType.Unit:
                    var unit = ((UnitEntity)selectedEntity);
                    return IsPossibleUnitEnhance(unit);
                case ListHeader.ButtonType.Guardian:
                    var guardian = ((GuardianEntity)selectedEntity);
                    return !guardian.IsMaxPlusValue();
                case ListHeader.ButtonType.Accessory:
                case ListHeader.ButtonType.Weapon:
                    var accessory = ((AccessoryEntity)selectedEntity);
                    return !accessory.IsMaxPlusValue();
            }
            return false;
        }

        /// <summary>
        /// Clears the selection and builds every list. The guardian list is awaited first, because
        /// it fills its icons asynchronously.
        /// </summary>
        protected override async Task InitializeAllList()
        {
            selectedEntity = null;
            await RefreshGuardianList();
            RefreshUnitList();
            RefreshAccessoryList(null, false);
            RefreshAccessoryList(null, true);
        }

        /// <summary>
        /// Resets all four lists and hides both enhance buttons, because a selection from the
        /// previous tab would no longer match the active tab. The ability toggle is shown only on
        /// the Unit tab.
        /// </summary>
        protected override void OnSwitchTab(ListHeader.ButtonType tab)
        {
            selectedEntity = null;

            _unitList.UnselectAll();
            _accessoryList.UnselectAll();
            _guardianList.UnselectAll();
            _weaponList.UnselectAll();
            enhanceButton.gameObject.SetActive(false);
            enhanceDisableButton.SetActive(false);
            abilityDisplayChangeButton.gameObject.SetActive(tab == ListHeader.ButtonType.Unit);
            // The campaign banner shows only when the flag is true, and a null flag hides it. The
            // text appends the great-success scale as reported by HomeService.
            enhanceCampaign.SetActive(GeServerAgent.Model.Service.HomeService.Instance.isUnitEnhanceCampaign ?? false);
            enhanceCampaignText.text = "大成功確率" + GeServerAgent.Model.Service.HomeService.Instance.GreatSucessScale;
            ClearDirty();
        }

        /// <summary>
        /// Rebuilds the accessory and weapon lists only when another part of the page has marked
        /// them dirty, then clears the flag so the next tab switch skips the rebuild.
        /// </summary>
        void ClearDirty()
        {
            if (PageModel.EnhancePanel.IsAccessoryPanelDirty)
            {
                RefreshAccessoryList();
                RefreshAccessoryList(null, false);
                PageModel.EnhancePanel.IsAccessoryPanelDirty = false;
            }
        }



        /// <summary>
        /// Rebuilds the unit list from every owned unit that can still be enhanced. The rebuild
        /// hides both enhance buttons until a row is selected again. A row whose id string equals
        /// initialSelectionKey is selected, but SelectUnit is not called for it.
        /// </summary>
        public void RefreshUnitList(string initialSelectionKey = null)
        {
            _unitList.Clear();
            _unitList.IsMultiSelectable = false;
            _unitList.ScrollToTop();
            enhanceButton.gameObject.SetActive(false);
            enhanceDisableButton.SetActive(false);

            // The sort choice is stored under a key derived from this class name plus "_Unit".
            // RarityDesc is the default when nothing is stored.
            PlayerDataSortType sortType = _listHeader.UnitFilterComponent.GetCurrentSortType($"{GetType().Name}_Unit", PlayerDataSortType.RarityDesc);
            ApplyUnitSort(sortType);

            var list = GeServerAgent.ServerProvider.Model.Unit.GetAllUnits().Where(unit =>
            {
                return IsPossibleUnitEnhance(unit);
            });

            foreach (var data in _unitList.InitializeUnits(list, WrapUnitListViewData.UsingSituationEnum.EnhanceList, false))
            {
                data.SortType = sortType;
                data.OnClick = (d) =>
                {
                    _unitList.Select(d.Unit.PlayerUnitId.Value);
                    SelectUnit(d.Unit);
                };

                // The lock and SD-display toggles push the unit through ChangeUnitParamter only
                // while the Unit tab is active. This in turn raises OnUnitParameterChanged, which
                // refreshes the row.
                data.OnChangeLockClick = (unit) =>
                {
                    if (this._listHeader.ActiveButtonType == ListHeader.ButtonType.Unit)
                    {
                        PageModel.ChangeUnitParamter(unit);
                    }
                };

                data.OnChangeSDDisplayClick = (unit) =>
                {
                    if (this._listHeader.ActiveButtonType == ListHeader.ButtonType.Unit)
                    {
                        PageModel.ChangeUnitParamter(unit);
                    }
                };

                if (data.Unit.PlayerUnitId.ToString() == initialSelectionKey)
                {
                    _unitList.Select(data.Unit.PlayerUnitId.Value);
                }
            }
            RefreshUnitListCounter();
        }

        /// <summary>
        /// Passes the fixed keys NameAsc, LevelDesc and IdAsc together with the chosen key to the
        /// list. The chosen key is also stamped on every row so each row can show the value it is
        /// sorted by.
        /// </summary>
        protected override void ApplyUnitSort(PlayerDataSortType sortType)
        {
            _unitList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, PlayerDataSortType.LevelDesc, PlayerDataSortType.IdAsc, sortType });
            foreach (WrapUnitListViewData data in _unitList.GetAllData())
            {
                data.SortType= sortType;
            }
        }

        protected override void ApplyGuardianSort(PlayerDataSortType sortType)
        {
            _guardianList.ApplyMultiSort(new[] { sortType });
        }

        protected override void ApplyAccessorySort(PlayerDataSortType sortType)
        {
            ApplyAccessoryAndWeaponSort(sortType);
        }

        /// <summary>
        /// A unit is excluded only when all four limits are reached at once: max level, uncap count
        /// at least EvolutionUncapCount, burst medal at its maximum, and five slots. A unit at max
        /// level with four slots still returns true.
        /// </summary>
        bool IsPossibleUnitEnhance(UnitEntity unit)
        {
            if (unit.IsMaxLevel() &&
                unit.UncapCount >= UnitService.EvolutionUncapCount &&
                unit.BurstMedalLevel == UnitEntity.MaxBurstMedalLevel &&
                unit.SlotCount == 5)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds either the accessory list or the weapon list, chosen by isAccessory. Both lists
        /// share one stored sort key with the "_Accessory" suffix. Only items whose PlusValue is
        /// below MaxPlusValue are listed.
        /// </summary>
        protected void RefreshAccessoryList(string initialSelectionKey = null, bool isAccessory = true)
        {
            if (isAccessory)
            {
                _accessoryList.Clear();
                _accessoryList.IsMultiSelectable = false;
                _accessoryList.ScrollToTop();
            }
            else
            {
                _weaponList.Clear();
                _weaponList.IsMultiSelectable = false;
                _weaponList.ScrollToTop();
            }

            PlayerDataSortType sortType = _listHeader.AccessoryFilterComponent.GetCurrentSortType($"{GetType().Name}_Accessory", PlayerDataSortType.RarityDesc);
            ApplyAccessorySort(sortType);

            IEnumerable<AccessoryEntity> list;
            if (isAccessory)
            {
                list = GeServerAgent.ServerProvider.Model.Accessory.GetAllAccessories().Where(it => it.PlusValue < it.MaxPlusValue);
            }
            else
            {
                list = GeServerAgent.ServerProvider.Model.Accessory.GetAllWeapon().Where(it => it.PlusValue < it.MaxPlusValue);
            }

            IEnumerable<WrapAccessoryListViewData>
            data
            ;
            if (isAccessory)
            {
                data= _accessoryList.InitializeAccessories(list, WrapAccessoryListViewData.UsingSituationEnum.EnhanceListAccesory, false);
            }
            else
            {
                data= _weaponList.InitializeAccessories(list, WrapAccessoryListViewData.UsingSituationEnum.EnhanceListAccesory, false);

            }
            var initialSelectExistInList = false;
            foreach (var item in data)
            {
                item.SortType = sortType;
                // The click handler captures isAccessory, so each row selects within its own list
                // before it updates the detail panel and buttons.
                item.OnClick = (d) =>
                {
                    if (isAccessory)
                    {
                        _accessoryList.Select(d.Accessory.GetPrimaryKey());
                    }
                    else
                    {
                        _weaponList.Select(d.Accessory.GetPrimaryKey());
                    }

                    SelectAccessory(d.Accessory);
                };

                item.OnLongClick = (d) =>
                {
                    SceneModel.View.ShowDialog(new DetailDialogArgs
                    {
                        dataId = d.Accessory.PlayerAccessoryId.Value,
                        playerUnitIdForAccessory = d.Accessory.PlayerUnitId,
                        dataType = DetailDataType.PlayerAccessory,
                        editable = true
                    });
                };
                // A row matching the key is selected both in the list and through SelectAccessory.
                // Only then are the detail panel and buttons restored.
                if (item.Accessory.GetPrimaryKey() == initialSelectionKey)
                {
                    if (isAccessory)
                    {
                        _accessoryList.Select(item.Accessory.GetPrimaryKey());
                    }
                    else
                    {
                        _weaponList.Select(item.Accessory.GetPrimaryKey());
                    }

                    SelectAccessory(item.Accessory);
                    initialSelectExistInList = true;
                }

            }
            // When the requested key is no longer listed, for example because the item just
            // reached its max plus value, SelectAccessory(null) clears the detail panel and hides
            // both enhance buttons.
            if (initialSelectionKey != null && !initialSelectExistInList)
            {
                SelectAccessory(null);
            }

            _listCounter.Current = _unitList.Count;
        }


        /// <summary>
        /// Rebuilds the guardian list from guardians below their max plus value. Icons are added
        /// through an awaited BufferEach, and the list is scrolled to the top afterwards.
        /// </summary>
        public async Task RefreshGuardianList(string initialSelectionKey = null)
        {
            _guardianList.Clear();
            _guardianList.IsMultiSelectable = false;

            PlayerDataSortType sortType;

            if (_guardianList.IsEmpty())
            {
                var list = GuardianService.Instance.GetAllGuardians().Where(it => it.PlusValue < it.MaxPlusValue).ToList();

                await list.BufferEach((guardian, index) =>
                {
                    // The callback returns false once _guardianList is null. This check matters
                    // because the loop spans awaits.
                    if (null == _guardianList) return false;
                    var data = _guardianList.AddIcon(guardian, GuardianIcon.UsingSituation.EnhanceList);
                    data.UseFrameOnSelect = true;
                    data.OnClick = (_icon) =>
                    {
                        _guardianList.Select(_icon.Guardian.GetPrimaryKey());
                        SelectGuardian(_icon.Guardian);
                    };
                    return true;
                }, 60);

                _guardianList.ScrollToTop();
            }

            if (string.IsNullOrEmpty(initialSelectionKey) == false)
            {
                // First throws InvalidOperationException when no guardian has this key, so callers
                // must pass a key of an existing guardian. The selection is applied before the
                // sort.
                var initialGuardian = GuardianService.Instance.GetAllGuardians().First(g => g.GetPrimaryKey() == initialSelectionKey);
                SelectGuardian(initialGuardian);
                _guardianList.Select(initialSelectionKey);
            }

            sortType = _listHeader.GuardianFilterComponent.GetCurrentSortType($"{GetType().Name}_Guardian", PlayerDataSortType.RarityDesc);
            ApplyGuardianSort(sortType);
        }

        /// <summary>
        /// チュートリアルで使用。ゲームシナリオのTutorialStepオブジェクト生成時にフックされる
        /// </summary>
        /// <param name="obj"></param>
        public void SendUnitEnhanceButtonToScenario(object obj)
        {
            (obj as Action<Button>)?.Invoke(enhanceButton);
        }

        /// <summary>
        /// Updates the selection, the detail panel and the button pair for a unit. A null unit
        /// hides both buttons.
        /// </summary>
        public void SelectUnit(UnitEntity unit)
        {
            selectedEntity = unit;
            this.PageModel.UnitDetailPanel.Show(unit);
            enhanceButton.gameObject.SetActive(unit != null && IsPossibleUnitEnhance(unit));
            enhanceDisableButton.SetActive(unit != null && !IsPossibleUnitEnhance(unit));
        }

        /// <summary>
        /// For guardians, the active button shows when the guardian is below its max plus value,
        /// and the disabled button shows when it is at the max. A null guardian hides both buttons.
        /// </summary>
        public void SelectGuardian(GuardianEntity guardian)
        {
            selectedEntity = guardian;
            this.PageModel.GuardianDetailPanel.Show(guardian);
            enhanceButton.gameObject.SetActive(guardian != null && !guardian.IsMaxPlusValue());
            enhanceDisableButton.SetActive(guardian != null && guardian.IsMaxPlusValue());
        }

        /// <summary>
        /// Follows the same rule as SelectGuardian. It also takes null from RefreshAccessoryList to
        /// clear the selection.
        /// </summary>
        public void SelectAccessory(AccessoryEntity accessory)
        {
            selectedEntity = accessory;
            this.PageModel.AccessoryDetailPanel.Show(accessory);
            enhanceButton.gameObject.SetActive(accessory != null && !accessory.IsMaxPlusValue());
            enhanceDisableButton.SetActive(accessory != null && accessory.IsMaxPlusValue());
        }

        /// <summary>
        /// Opens the enhance dialog for selectedEntity, deploying it once if needed. Callers raise
        /// the panel flag themselves, before or after this call.
        /// </summary>
        async Task EnhanceOnClick()
        {
            if (_unitDialog == null)
            {
                _unitDialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartyEnhanceUnitDialog(this);
            }


            switch (_listHeader.ActiveButtonType)
            {
                // Only the unit case registers a close callback, which sets _unitDialog to null so
                // the next open deploys a new dialog. It also drops the skill-medal reference so
                // OnCloseDialog hides only this dialog.
                case ListHeader.ButtonType.Unit:
                    _skillMedalDialog = null;
                    _unitDialog.Show(new PartyEnhanceUnitDialog.ShowParameter(selectedEntity, () =>
                    {
                        _unitDialog = null;
                    }));
                    break;
                // Guardians, accessories and weapons pass no close callback, so the deployed
                // dialog is kept and reused on the next click.
                case ListHeader.ButtonType.Guardian:
                    _unitDialog.Show(new PartyEnhanceUnitDialog.ShowParameter(selectedEntity, null));
                    break;
                case ListHeader.ButtonType.Accessory:
                case ListHeader.ButtonType.Weapon:
                    _unitDialog.Show(new PartyEnhanceUnitDialog.ShowParameter(selectedEntity, null));
                    break;
            }
        }
    }
}

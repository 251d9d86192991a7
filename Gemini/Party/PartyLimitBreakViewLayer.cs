/*
 * Drives the party screen's limit-break layer, where the player picks a unit, reviews the required
 * materials and skills, and confirms a limit break. Panels are deployed lazily from prefabs on
 * first use and kept in fields; OnLeavePage clears some of those references so the next entry
 * deploys them again. The selected unit and the current view state are shared by the button
 * callbacks, the model subscriptions and ChangeVisibility. ChangeVisibility is the single place
 * that decides which panels are active for each View, and the back action depends on the
 * _currentView it records. A confirmed limit break goes through LimitBreakService and then shows
 * either a result dialog or the evolution panel, depending on the new uncap count.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    /// <summary>
    /// パーティ画面  限界突破
    /// </summary>
    public class PartyLimitBreakViewLayer : PageViewLayerBase<PartyPageModel>
    {
        // 画面の状態
        public enum View
        {
            /// <summary> ユニット一覧 </summary>
            UnitList,
            /// <summary> 選択中 </summary>
            Selected,
            /// <summary> スキル詳細 </summary>
            SkillDetail,
        }

        //====== Prefab ========================================================
        [SerializeField] private LimitBreakCommandPanel commandPrefab;
        [SerializeField] private LimitBreakSelectPanel selectPanelPrefab;
        [SerializeField] private LimitBreakItemPanel limitBreakItemPrefab;
        [SerializeField] private LimitBreakDetailPanel limitBreakDetailPrefab;
        [SerializeField] private LimitBreakResultDialog limitBreakResultDialog;
        [SerializeField] private EvolutionDialog evolutionDialog;
        [SerializeField] private LimitBreakSkillPanel limitBreakSkillPrefab;
        [SerializeField] private EvolutionPanel evolutionPanelPrefab;
        [SerializeField] private EvolutionDialogPanel evolutionDialogPanelPrefab;
        [SerializeField] private Button abilityDisplayChangeButton;
        [SerializeField] private Text abilityDisplayChangeText;

        //====== Prefabから生成したインスタンスを記録しておく用のフィールド =====
        private LimitBreakCommandPanel _commandPanel;
        private LimitBreakSelectPanel _selectPanel;
        private LimitBreakItemPanel _limitBreakItem;
        private LimitBreakDetailPanel _limitBreakDetail;
        private LimitBreakSkillPanel _limitBreakSkill;
        private EvolutionPanel _evolutionPanel;
        private EvolutionDialog _evolutionDialog;
        private PartyLimitBreakConfirmationDialog _partyLimitBreakConfirmationDialog;
        private PartyLimitBreakConfirmationDialog _partySellCompletedDialog;

        //====== unit関連メンバ ================================================
        // 選択中のユニット
        private UnitEntity SelectedUnit = null;

        //====== その他メンバ ==================================================
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.PartyLimitBreak;
        public override SceneFlag MySceneFlag => SceneFlag.PartyEdit;
        protected override UiSceneType? MySceneType => UiSceneType.PartyLimitBreak;
        protected override DestinationPageType MyPageType => DestinationPageType.UpdateUnit;

        // 画面の状態
        private View _currentView = View.UnitList;

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // Back handler for the scene: from Selected or SkillDetail it returns to the unit list
            // and reports true (handled); on the unit list it reports false, leaving the back
            // press to the default behaviour.
            SceneModel.View.ContextBackAction = () =>
            {
                if (_currentView != View.UnitList)
                {
                    ChangeVisibility(View.UnitList);
                    return Task.FromResult(true);
                }
                else
                {
                    return Task.FromResult(false);
                }
            };

            PageModel.CurrentViewLayer = MyLayerFlagName;
            var partyModel = SceneModel.FindModel<PartyPageModel>();

            // Runs only when the command panel does not exist yet, which is on first entry or
            // after OnLeavePage cleared it; button callbacks and the subscription below are
            // attached once per deployment.
            if (_commandPanel == null)
            {
                var commandPanelLocalScale = Vector3.one;
                var layoutOption = new LayoutOption()
                {
                    MarginLeft = 647,
                    MarginBottom = 2,
                    UseBottomAnchor = true,
                };
                // On wider-than-default screens the panel sits further left (610 instead of 647)
                // and is scaled by the shared wide-screen factor.
                if (ScreenUtil.ScreenIsWiderAspectThanDefault())
                {
                    layoutOption.MarginLeft = 610;
                    commandPanelLocalScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
                _commandPanel = await commandPrefab.Deploy(commandPrefab, this, layoutOption);
                _commandPanel.transform.localScale = commandPanelLocalScale;
                _commandPanel.OnOkButtonClick = async () => await OkOnClick();
                _commandPanel.OnLimitBreakClick = async () =>
                {
                    // The confirmation dialog and its OnOk handler are created only once; the
                    // handler reads SelectedUnit at click time, so it always acts on the current
                    // selection.
                    if (_partyLimitBreakConfirmationDialog == null)
                    {
                        _partyLimitBreakConfirmationDialog = await PartyPagePrefabCache.Instance.DeployPartyLimitBreakConfirmationDialog(this);
                        _partyLimitBreakConfirmationDialog.OnOk = async () =>
                        {
                            // Screen transitions are blocked while the request runs; every exit
                            // path re-enables them, either directly, through the result dialog's
                            // close callback, after the evolution panel finishes, or in the catch
                            // block.
                            partyModel.IsTransitionInFrame(false);

                            partyModel.RegisterExceptionEvent(true);

                            try
                            {
                                var result = await LimitBreakService.Instance.DoLimitBreak(SelectedUnit);
                                // A false result is reported as expired items and leaves the
                                // selection and panels unchanged.
                                if (!result)
                                {
                                    SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                                    partyModel.IsTransitionInFrame(true);
                                }
                                else
                                {
                                    // Re-reads the unit from UnitService after the break, so
                                    // SelectedUnit still holds the before state and unit holds the
                                    // after state; both are passed on for comparison.
                                    UnitEntity unit = UnitService.Instance.GetUnit((long)SelectedUnit.PlayerUnitId);

                                    // Below EvolutionUncapCount a normal result dialog is shown;
                                    // at or above it the evolution panel is shown instead.
                                    if ((int)unit.UncapCount < UnitService.EvolutionUncapCount)
                                    {
                                        var dialogResult = await LimitBreakResultDialog.DeployAsDialog(limitBreakResultDialog, this);
                                        dialogResult.Show(new LimitBreakResultDialog.ShowParameter(SelectedUnit, unit, () => partyModel.IsTransitionInFrame(true)));
                                    }
                                    else
                                    {
                                        if (_evolutionPanel == null)
                                        {
                                            _evolutionPanel = await evolutionPanelPrefab.Deploy(evolutionPanelPrefab, this, new LayoutOption() { StretchHeight = true });
                                        }

                                        // The offsets are reapplied on every show, not only when
                                        // the panel is first deployed.
                                        RectTransform bg = _evolutionPanel.GetComponent<RectTransform>();
                                        bg.offsetMin = new Vector2(-153, 0); 
                                        bg.offsetMax = new Vector2(0, 110);

                                        await _evolutionPanel.Show(SelectedUnit, unit);

                                        partyModel.IsTransitionInFrame(true);
                                    }

                                    // Publishes the updated unit so list and detail views holding
                                    // the old parameters refresh.
                                    PageModel.ChangeUnitParamter(unit);
                                    unit = null;
                                }
                            }
                            catch (Exception e)
                            {
                                // After the exception is handled, execution still falls through to
                                // RegisterExceptionEvent(false) below.
                                ExceptionHandler.Instance.Handle(e);
                                partyModel.IsTransitionInFrame(true);
                            }

                            partyModel.RegisterExceptionEvent(false);
                        };
                        _partyLimitBreakConfirmationDialog.OnCancel = () => { };
                    }

                    _partyLimitBreakConfirmationDialog.Show(new PartyLimitBreakConfirmationDialog.ShowParameter());
                    // When one more break reaches EvolutionUncapCount exactly, the dialog switches
                    // to its alternate text; for example, a unit one step below that count takes
                    // the true branch.
                    if ((int)SelectedUnit.UncapCount + 1 == UnitService.EvolutionUncapCount)
                    {
                        _partyLimitBreakConfirmationDialog.SwitchText(true);
                    }
                    else
                    {
                        _partyLimitBreakConfirmationDialog.SwitchText(false);
                    }
                    var currentMaxLevel = SelectedUnit.MaxLevel;
                    // The next cap is looked up from rarity and the uncap count the unit would
                    // have after this break, so the dialog shows current versus next max level.
                    var nextMaxLevel = EnhanceUnitService.Instance.GetMaxLevel(SelectedUnit.Rarity, (int)SelectedUnit.UncapCount + 1);
                    _partyLimitBreakConfirmationDialog.SetLevelText(currentMaxLevel, nextMaxLevel);
                };
                _commandPanel.OnDetailClick = async () =>
                {
                    if (_limitBreakSkill == null)
                    { 
                        // Deployed lazily on first detail click; later clicks reuse the instance
                        // and only call Show with the current unit.
                        _limitBreakSkill = await limitBreakSkillPrefab.Deploy(limitBreakSkillPrefab, this, new LayoutOption() { MarginLeft = -18, MarginTop = -11, MarginBottom = 113, StretchHeight = true }); 
                    }
                    _limitBreakSkill.Show(SelectedUnit);
                    ChangeVisibility(View.SkillDetail);
                };
                _commandPanel.OnMaterialClick = () => ChangeVisibility(View.Selected);

                // Keeps the select panel's entry for a unit in step with parameter changes; the
                // null check covers changes that arrive before the panel exists.
                PageModel.OnUnitParameterChanged.Subscribe(unit =>
                {
                    _selectPanel?.RefreshUnit(unit);
                }).AddTo(this);
            }

            if (_selectPanel == null)
            {
                var panel = await selectPanelPrefab.Deploy(selectPanelPrefab, this, new LayoutOption()
                {
                    MarginTop = -25,
                });
                _selectPanel = panel;
            }

            // Every entry rebuilds the list and starts with no selection, so state from a previous
            // visit is not shown.
            _selectPanel.InitializeUnitList();
            SelectedUnit = null;
            ChangeVisibility(View.UnitList);

            // A target unit set by another page is preselected, and if it can be limit broken the
            // layer jumps straight to the materials view; OkOnClick does nothing unless
            // SelectedUnit has been set by then.
            if (PageModel.TargetPlayerUnitId != null)
            {
                var unit = UnitService.Instance.GetUnit((long)PageModel.TargetPlayerUnitId);
                _selectPanel.SelectFirstUnit(unit);
                if (LimitBreakService.Instance.CanDoLimitBreak(unit))
                {
                    await OkOnClick();
                }
                // Cleared after use so later entries do not repeat the jump.
                PageModel.TargetPlayerUnitId = null;
            }

            // Sets the label from the flag with the same mapping the toggle in ViewLayerBind uses,
            // then applies the flag to the list.
            if (partyModel.isNotDisplayAbility == false)
            {
                abilityDisplayChangeText.text = "アビリティを\n表示する";
            }
            else if (partyModel.isNotDisplayAbility == true)
            {
                abilityDisplayChangeText.text = "アビリティを\n表示しない";
            }
            _selectPanel._unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
        }

        // 限界突破ボタンの押下可/不可状態を切替える
        private void SwitchShortageLvState()
        {
            // The button is enabled only when the item panel allows it and the unit meets the
            // level condition from IsFillLevel; _limitBreakItem must already be deployed, which
            // OkOnClick ensures.
            var activeLimitBreakButton = _limitBreakItem.LimitBreakButtonState && LimitBreakService.Instance.IsFillLevel(SelectedUnit) ? true : false;
            _commandPanel?.SwitchLimitBreakButtonState(activeLimitBreakButton);
        }

        // UI表示切替
        private void ChangeVisibility(View view)
        {
            // The command panel is told both the view and whether a unit is selected, so it can
            // lay out its buttons for that combination.
            _commandPanel?.ChangeVisibility(view, SelectedUnit != null ? true : false);
            switch (view)
            {
                case View.UnitList:
                    _selectPanel?.gameObject.SetActive(true);
                    _limitBreakItem?.gameObject.SetActive(false);
                    _limitBreakDetail?.gameObject.SetActive(false);
                    _limitBreakSkill?.gameObject.SetActive(false);
                    // On the unit list, the detail panel follows the selection: hidden with none,
                    // shown for the selected unit otherwise.
                    if (SelectedUnit == null)
                    {
                        PageModel.UnitDetailPanel.Hide();
                    }
                    else
                    {
                        PageModel.UnitDetailPanel.Show(SelectedUnit);
                    }
                    break;
                case View.Selected:
                    _selectPanel?.gameObject.SetActive(false);
                    _limitBreakItem?.gameObject.SetActive(true);
                    _limitBreakDetail?.gameObject.SetActive(true);
                    _limitBreakSkill?.gameObject.SetActive(false);
                    PageModel.UnitDetailPanel.Hide();
                    break;
                case View.SkillDetail:
                    _selectPanel?.gameObject.SetActive(false);
                    _limitBreakItem?.gameObject.SetActive(false);
                    _limitBreakDetail?.gameObject.SetActive(false);
                    _limitBreakSkill?.gameObject.SetActive(true);
                    PageModel.UnitDetailPanel.Show(SelectedUnit);
                    break;
            }
            // Recorded last, after the panels are switched; the back handler reads this value.
            _currentView = view;
        }

        private void ChangeLimitBreakButtonText()
        {
            if (SelectedUnit == null) { return; }
            string lbString = "未定義";
            // Uncap counts 0 through 4 each map to a label; any other count keeps the default
            // string.
            switch (SelectedUnit.UncapCount.Value)
            {
                case 0:
                    lbString = "第1限界突破";
                    break;
                case 1:
                    lbString = "第2限界突破";
                    break;
                case 2:
                    lbString = "第3限界突破";
                    break;
                case 3:
                    lbString = "神化";
                    break;
                case 4:
                    lbString = "第2神化(仮)";
                    break;
            }
            _commandPanel.LimitBreakText = lbString;
            return;
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only these references are cleared; the evolution panel and confirmation dialog
        /// references persist across pages.
        /// </summary>
        protected override Task OnLeavePage()
        {
            _commandPanel = null;
            _selectPanel = null;
            _limitBreakItem = null;
            _limitBreakDetail = null;
            _limitBreakSkill = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaving the layer drops the selection; panels stay deployed for the next entry.
        /// </summary>
        protected override Task OnLeaveViewLayer()
        {
            SelectedUnit = null;
            return Task.CompletedTask;
        }

        protected override void ViewLayerBind(SceneModel model)
        {
            var partyModel = SceneModel.FindModel<PartyPageModel>();

            // After a completed limit break, the list, item panel, button state, detail panel,
            // button text and unit detail are all refreshed from the new unit; the button rule
            // matches SwitchShortageLvState.
            partyModel.LimitBreakPanel.OnCompleteLimitBreak.Subscribe(unit =>
            {
                SelectedUnit = unit;
                _selectPanel.InitializeUnitList();
                _limitBreakItem.Refresh(unit);
                var enableLimitBreakButton = _limitBreakItem.LimitBreakButtonState && LimitBreakService.Instance.IsFillLevel(SelectedUnit) ? true : false;
                _commandPanel?.SwitchLimitBreakButtonState(enableLimitBreakButton);
                // Uses IsItemEnough after the item panel refresh above, so it reflects the updated
                // unit.
                _limitBreakDetail.Refresh(unit, _limitBreakItem.IsItemEnough);

                ChangeLimitBreakButtonText();
                PageModel.UnitDetailPanel.Show(unit);
            }).AddTo(this);

            // A full refresh drops the selection and returns to the list view before rebuilding
            // it.
            partyModel.LimitBreakPanel.OnRefreshUnits.Subscribe(unit =>
            {
                SelectedUnit = null;
                ChangeVisibility(View.UnitList);

                _selectPanel.InitializeUnitList();
                PageModel.UnitDetailPanel.Show(null);
            }).AddTo(this);

            // Rerunning the UnitList view makes the unit detail panel show the newly selected
            // unit.
            partyModel.LimitBreakPanel.OnSelectUnit.Subscribe(unit =>
            {
                SelectedUnit = unit;
                ChangeVisibility(View.UnitList);
            }).AddTo(this);

            partyModel.OnUnitParameterChanged.Subscribe(unit =>
            {
                if (_selectPanel != null)
                {
                    // The filters are read before RefreshUnit; when an attack-attribute or
                    // tribe/job filter is active, the whole list is rebuilt once, because
                    // isRefreshUnit stops the loop after the first match.
                    var filters = _selectPanel._listFilter.CurrentPlayerDataFilterTypes;
                    _selectPanel.RefreshUnit(unit);
                    if (filters != null)
                    {
                        bool isRefreshUnit = false;
                        foreach (PlayerDataFilterType filter in filters)
                        {
                            if (isRefreshUnit)
                            {
                                break;
                            }
                            switch (filter)
                            {
                                case PlayerDataFilterType.AttackAttributeText:
                                case PlayerDataFilterType.TribeJobList:
                                    isRefreshUnit = true;
                                    _selectPanel.InitializeUnitList();
                                    break;
                            }
                        }
                    }
                }
            }).AddTo(this);

            // Same pattern as above for accessory changes, but here the full rebuild is triggered
            // by the passive-skill filters.
            partyModel.OnUnitAccessoryChanged.Subscribe(unit =>
            {
                bool isRefreshUnit = false;
                if (_selectPanel != null)
                {
                    var filters = _selectPanel._listFilter.CurrentPlayerDataFilterTypes;
                    _selectPanel.RefreshUnit(unit);
                    if (filters != null)
                    {
                        foreach (PlayerDataFilterType filter in filters)
                        {
                            if (isRefreshUnit)
                            {
                                break;
                            }
                            switch (filter)
                            {
                                case PlayerDataFilterType.MyAssitPassiveSkill:
                                case PlayerDataFilterType.CurrInfoPassiveSkill:
                                    isRefreshUnit = true;
                                    _selectPanel.InitializeUnitList();
                                    break;
                            }
                        }
                    }
                }
            }).AddTo(this);

            // Toggles the shared flag and its label together, then applies it to the list; the
            // handler assumes the select panel has been deployed.
            abilityDisplayChangeButton.OnClick((button) => {
                if (partyModel.isNotDisplayAbility == false)
                {
                    partyModel.isNotDisplayAbility = true;
                    abilityDisplayChangeText.text = "アビリティを\n表示しない";
                }
                else if (partyModel.isNotDisplayAbility == true)
                {
                    partyModel.isNotDisplayAbility = false;
                    abilityDisplayChangeText.text = "アビリティを\n表示する";
                }
                _selectPanel._unitList.ApplyShowAbility(partyModel.isNotDisplayAbility);
            });

            // Wide screens get the same scale as the command panel and a fixed anchored position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            { 
                abilityDisplayChangeButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                abilityDisplayChangeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-440, 6);
            }
        }

        // 選択中ユニットの限界突破素材・詳細を表示する
        private async Task OkOnClick()
        {
            // Without a selection there is nothing to show, so the panels and the view stay as
            // they are.
            if (SelectedUnit == null) { return; }

            if (_limitBreakItem == null)
            {
                // Margins differ on wider screens: left 87 and top 80 instead of -8 and -11.
                var itemPanel = await limitBreakItemPrefab.Deploy(limitBreakItemPrefab, this, new LayoutOption()
                {
                    MarginLeft = ScreenUtil.ScreenIsWiderAspectThanDefault() ? 87 : -8,
                    MarginTop = ScreenUtil.ScreenIsWiderAspectThanDefault() ? 80 : -11,
                    MarginBottom = 121,
                    SpacingScrollbarForSide = 20,
                    StretchHeight = true,
                });
                _limitBreakItem = itemPanel;
            }
            _limitBreakItem?.Refresh(SelectedUnit);

            if (_limitBreakDetail == null)
            {
                var detailPanel = await limitBreakDetailPrefab.Deploy(limitBreakDetailPrefab, this, new LayoutOption()
                {
                    MarginLeft = 827,
                    Width = 290,
                    Height = 520,
                    MarginTop = 60,
                    UseCenterAnchor = true,
                });
                _limitBreakDetail = detailPanel;
                // The detail panel's change-unit action returns to the unit list and keeps the
                // current selection.
                _limitBreakDetail.OnChangeUnit = () => ChangeVisibility(View.UnitList);
            }
            // Depends on the item panel having been refreshed first, because IsItemEnough comes
            // from it.
            _limitBreakDetail?.Refresh(SelectedUnit, _limitBreakItem.IsItemEnough);

            ChangeLimitBreakButtonText();
            ChangeVisibility(View.Selected);
            // The item panel's state is applied first; SwitchShortageLvState then narrows it
            // further with the level check.
            _commandPanel?.SwitchLimitBreakButtonState(_limitBreakItem.LimitBreakButtonState);
            SwitchShortageLvState();
        }
    }
}

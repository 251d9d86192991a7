/*
 * Runs the party-page enhancement dialog for a unit, guardian or accessory target. A ShowParameter
 * fixes the target and its type. OnDialogDeploy wires the buttons and subscribes to result streams
 * on the party page model. SwitchDialog moves between the Select, Confirm, Result and Hide states
 * by deploying panels on first use and then toggling their visibility. Selections made in the main
 * panel go through ShowConfirm to a confirm panel, and each result stream replaces Param with the
 * enhanced entity before returning to Select. Param is read by nearly every method, so it has to
 * be set before SwitchDialog runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using Gemini.Party;

namespace Gemini
{
    /// <summary>
    /// OnDialogShow receives the ShowParameter type argument and stores it in Param, which the rest
    /// of the dialog reads.
    /// </summary>
    public class PartyEnhanceUnitDialog : DialogComponentBase<PartyEnhanceUnitDialog.ShowParameter>
    {
        /// <summary>
        /// Each prefab field is paired with an underscore field that holds the deployed instance. A
        /// null instance means the panel is not deployed yet, and the deploy code creates one only
        /// in that case.
        /// </summary>
        [SerializeField] PartyEnhanceUnitDialogPanel dialogPanelPrefab;
        PartyEnhanceUnitDialogPanel _dialogPanel;
        [SerializeField] PartyEnhanceUnitDialogUnitPanel unitPanelPrefab;
        PartyEnhanceUnitDialogUnitPanel _unitPanel;
        [SerializeField] PartyEnhanceNotUnitDetailPanel accessoryDetailPanelPrefab;
        PartyEnhanceNotUnitDetailPanel _accessoryDetailPanel;
        [SerializeField] PartyEnhanceNotUnitDetailPanel guardianDetailPanelPrefab;
        PartyEnhanceNotUnitDetailPanel _guardianDetailPanel;
        [SerializeField] PartyEnhanceUnitDialogConfirmPanel unitConfirmPanelPrefab;
        PartyEnhanceUnitDialogConfirmPanel _unitConfirmPanel;
        [SerializeField] PartyEnhanceNotUnitDialogConfirmPanel notUnitConfirmPanelPrefab;
        PartyEnhanceNotUnitDialogConfirmPanel _notUnitConfirmPanel;
        [SerializeField] Button enhanceButton;
        [SerializeField] Button autoSelectButton;
        [SerializeField] Button unSelectButton;
        [SerializeField] Button closeButton;
        [SerializeField] RectTransform autoSelectImageArea;
        [SerializeField] Toggle autoSelectToggle;
        [SerializeField] Text autoSelectButtonText;
        [SerializeField] Button dayOfWeekButton;
        /// <summary>
        /// This dimmer belongs to this dialog and is shown only in Confirm and Result. The
        /// inherited Dimmer is shown in the other states.
        /// </summary>
        [SerializeField] DimmerButton dimmer;

        /// <summary>
        /// Holds the current target and the close callback. It is rebuilt from each enhancement
        /// result, so later confirms and panel loads see the enhanced entity.
        /// </summary>
        ShowParameter Param;

        /// <summary>
        /// Param is assigned before SwitchDialog because SwitchDialog reads Param.EnhanceTargetType
        /// to pick which side panel to deploy. Guardian and accessory targets set the auto-select
        /// state here from whether their plus value is capped. Unit targets get theirs from the tab
        /// callbacks wired in SwitchDialog.
        /// </summary>
        protected override async void OnDialogShow(ShowParameter param)
        {
            Param = param;
            await SwitchDialog(UnitDialogEnum.Select);

            switch (param.EnhanceTargetType)
            {
                case EnhanceTargetType.Unit:
                    _dialogPanel.LoadUnitPanel(param.Target as UnitEntity);
                    break;

                case EnhanceTargetType.Guardian:
                    UpdateEnhanceCommand((param.Target as GuardianEntity).IsMaxPlusValue());

                    _dialogPanel.LoadGuardianPanel(param.Target as GuardianEntity);
                    break;

                case EnhanceTargetType.Accessory:
                    UpdateEnhanceCommand((param.Target as AccessoryEntity).IsMaxPlusValue());

                    _dialogPanel.LoadAccessoryPanel(param.Target as AccessoryEntity);
                    break;
            }
        }

        public async Task PreviewResult()
        {
        }

        /// <summary>
        /// Runs the caller's close callback only if one was supplied.
        /// </summary>
        protected override void OnDialogHide()
        {
            Param.OnClose?.Invoke();
        }
        /// <summary>
        /// 確認用
        /// </summary>
        protected void OnCheck()
        {
        }

        /// <summary>
        /// Wires every control and model stream on each deploy. Subscriptions added with
        /// AddTo(this) end with this component; the toggle's subscription ends with Disposables.
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            var partyModel = SceneModel.FindModel<PartyPageModel>();

            enhanceButton.OnClick(async _ => await ShowConfirm());

            // The toggle starts from the saved option. Each change writes the option back and
            // saves it. autoSelectUnit later passes the same flag to TryAutoSelectMaterial.
            autoSelectToggle.isOn = OptionService.Instance.OptionData.EnhanceAutoSelectDesc;
            autoSelectToggle.OnValueChangedAsObservable()
                .Subscribe(async isOn =>
                {
                    OptionService.Instance.OptionData.EnhanceAutoSelectDesc = isOn;
                    await OptionService.Instance.Save();
                })
                .AddTo(Disposables);

            // Auto-select dispatches on the target type, and Weapon shares the accessory path. A
            // success moves straight to the confirm step.
            autoSelectButton.OnClick(async _ =>
            {
                switch (Param.EnhanceTargetType)
                {
                    case EnhanceTargetType.Unit:
                        await autoSelectUnit();
                        break;
                    case EnhanceTargetType.Guardian:
                        await autoSelectGuardian();
                        break;
                    case EnhanceTargetType.Accessory:
                    case EnhanceTargetType.Weapon:
                        await autoSelectAccessory();
                        break;
                }
            });
            // Clears every selection in the main panel. When the selection count changes, the
            // observer set up in SwitchDialog updates the enhance button.
            unSelectButton.OnClick(async _ =>
            {
                _dialogPanel.UnselectAll();
            });
            // The back action is registered before leaving. On return from the day-of-week page it
            // stores the target id on the party model and reloads the party edit scene with the
            // enhance layer, so this dialog reopens for the same target.
            dayOfWeekButton.OnClick(async _ =>
            {
                // 曜日クエリ表示ボタンを押したタイミングで遷移する
                SceneModel.Loader.SetBackAction(async () =>
                {
                    // 編成に戻ってきたタイミングで開いておいたパーティー強化を再度開く
                    partyModel.TargetPlayerUnitId = Param.Target.GetId();
                    // 再度ダイアログを開くようにセットしてあげる
                    await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit, ViewLayerFlagName.PartyEnchant1, true);
                });
                // 編成ページに戻る際にバックアクションから戻ってこれるように
                await SceneModel.Loader.LoadAsync(SceneModel, DestinationPageType.DayOfWeek);
            });

            // Hide undeploys any confirm panel and hides every panel, leaving only the inherited
            // Dimmer active.
            closeButton.OnClick(async _ =>
                {
                    await SwitchDialog(UnitDialogEnum.Hide);

                });

            // Marks the model's enhance panel as closed.
            OnCloseButtonClick = () =>
            {
                partyModel.EnhancePanel.isPanel.Value = false;
            };

            // The model is asked to return to Select, which comes back here through
            // OnSwitchDialog. The private disposables collection is then disposed.
            dimmer.OnClickDone = () =>
                {
                    partyModel.EnhancePanel.SwitchDialog(UnitDialogEnum.Select);

                    disposables.Dispose();
                };

            // Order matters. The result dialog is shown with its OK callback, its data is
            // refreshed, and only then does this dialog switch to Result. The limit-break message
            // opens after that.
            partyModel.EnhancePanel.OnShowUnitResultDialog
            .Subscribe(async result =>
            {
                var dlg = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployUnitEnhanceResultDialog(this);

                // リザルトのコールバック処理を登録
                partyModel.RegisterExceptionEvent(true);
                dlg.Show(new UnitEnhanceResultDialog.ShowParameter(result, async () =>
                {
                    try
                    {
                        // デフォルトの強化OKボタンの押下時
                        partyModel.EnhancePanel.InvokeEnhance(EnhanceTargetType.Unit, result.after.GetPrimaryKey());

                        await SwitchDialog(UnitDialogEnum.Select);
                        // Param is rebuilt from the after entity, and the old OnClose is carried
                        // over so the caller's callback survives across results.
                        Param = new ShowParameter(result.after, Param.OnClose);
                        // 右側パネルの更新
                        _dialogPanel.LoadUnitPanel(Param.Target as UnitEntity);
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the OK callback go to the shared handler instead of
                        // escaping the async lambda.
                        ExceptionHandler.Instance.Handle(ex);
                    }
                }));
                partyModel.RegisterExceptionEvent(false);

                // 強化結果画面開く前に、全ての情報を更新しておく
                await dlg.Refresh();

                await SwitchDialog(UnitDialogEnum.Result);

                // The frame transition flag is set just before the optional limit-break message
                // appears.
                partyModel.IsTransitionInFrame(true);
                ShowEnhanceResultMessageDialog(result);
            })
            .AddTo(this);

            partyModel.EnhancePanel.OnShowAccessoryResultDialog
            .Subscribe(result =>
            {
                // Param is replaced first, because UpdateEnhanceCommand reads
                // Param.EnhanceTargetType and the panel reload should reflect the enhanced
                // accessory.
                Param = new ShowParameter(result.after, Param.OnClose);

                var before = result.before;
                var after = result.after;

                // A weapon is reported to the model under Weapon, although ShowParameter types
                // every AccessoryEntity as Accessory.
                if (after.AccessoryType == AccessoryType.Weapon)
                {
                    partyModel.EnhancePanel.InvokeEnhance(EnhanceTargetType.Weapon, after.GetPrimaryKey());
                }
                else
                {
                    partyModel.EnhancePanel.InvokeEnhance(EnhanceTargetType.Accessory, after.GetPrimaryKey());
                }
                // 右側パネルの更新
                _dialogPanel.LoadAccessoryPanel(after);
                UpdateEnhanceCommand(after.IsMaxPlusValue());

                // Builds one before/after line per stat. For example, HP going from 100 to 120
                // gives the line "HP 100 -> 120".
                var sb = new System.Text.StringBuilder();
                sb.Append($"\nHP {before.HitPoint} -> {after.HitPoint}\n");
                sb.Append($"攻撃力 {before.Attack} -> {after.Attack}\n");
                sb.Append($"防御力 {before.Defense} -> {after.Defense}\n");
                sb.Append($"移動力 {before.Activity} -> {after.Activity}\n");
                sb.Append($"\n  装飾品の強化が完了しました。");

                // 強化後の確認ダイアログ
                SceneModel.View.ShowMessageDialog("強化完了", sb.ToString(),
                async () => await SwitchDialog(UnitDialogEnum.Select));
            }).AddTo(this);

            partyModel.EnhancePanel.OnShowGuardianResultDialog
            .Subscribe(async entity =>
            {
                // A null entity ends the flow. The panel flag is cleared, the model closes the
                // dialog, and a guardian enhancement is reported with a null key.
                if (entity == null)
                {
                    // UIの処理を終了し、遷移先の処理を動かす
                    partyModel.EnhancePanel.isPanel.Value = false;
                    partyModel.EnhancePanel.CloseDialog();
                    partyModel.EnhancePanel.InvokeEnhance(EnhanceTargetType.Guardian, null);
                    return;
                }

                var message = "";
                // ガーディアンの強化
                Param = new ShowParameter(entity, Param.OnClose);
                var before = Param.Target as GuardianEntity;
                if (Param.EnhanceTargetType == EnhanceTargetType.Guardian)
                {
                    partyModel.EnhancePanel.InvokeEnhance(EnhanceTargetType.Guardian, before.GetPrimaryKey());
                    message = "ガーディアンの強化が完了しました。";
                }

                if (Param.EnhanceTargetType == EnhanceTargetType.Guardian)
                {
                    // 右側パネルの更新
                    _dialogPanel.LoadGuardianPanel(Param.Target as GuardianEntity);
                    UpdateEnhanceCommand((Param.Target as GuardianEntity).IsMaxPlusValue());
                }

                // Tells the party edit model that a guardian has changed.
                partyModel.PartyEditModel.IsGuardianUpdated = true;
                // 強化完了ダイアログの表示
                SceneModel.View.ShowMessageDialog("強化完了", message, async () => await SwitchDialog(UnitDialogEnum.Select));
            }).AddTo(this);

            // Lets the model drive state changes from outside, such as the dimmer's request to
            // return to Select.
            partyModel.EnhancePanel.OnSwitchDialog
            .Subscribe(async dialog => await SwitchDialog(dialog)).AddTo(this);

            // イベントリスナー代わり
            partyModel.OnInvokeMethod
            .Where(arg => arg.GetType() == typeof(PartyEnhanceInvokeMethodInfo)) // 型判別
            .Subscribe(arg =>
            {
                // 対象のメソッドの呼び出し
                // シナリオに関連付けてしまうのは考慮の必要あり
                if (arg == null) return;
                // GetMethod with only a name finds public members of the runtime type. An unknown
                // name gives null and the call is skipped. Several overloads sharing one name make
                // the lookup throw.
                var method = GetType().GetMethod(arg.MethodName);

                // Wraps ObjectType as the single argument.
                var parameters = new object[] {arg.ObjectType};

                // A non-null ObjectType is passed as the only argument, for example an
                // Action<Button> for SendEnhanceButtonToScenario. A null ObjectType passes no
                // arguments, which suits parameterless public methods such as
                // UpdateUnitEnhanceCommand.
                method?.Invoke(this, arg.ObjectType != null ? parameters: null);
            }).AddTo(this);

            // ボタン画像の設定
            SetButtonImage(autoSelectButton);
            // On screens wider than the default aspect, the bottom controls and the close button
            // are scaled. The bottom controls are then re-anchored and moved.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                closeButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;

                autoSelectButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                var autoSelectButtonRectTransform = autoSelectButton.GetComponent<RectTransform>();

                unSelectButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                var unSelectButtonRectTransform = unSelectButton.GetComponent<RectTransform>();

                enhanceButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                var enhanceButtonRectTransform = enhanceButton.GetComponent<RectTransform>();

                autoSelectImageArea.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                var autoSelectImageAreaRectTransform = autoSelectImageArea.GetComponent<RectTransform>();

                dayOfWeekButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                var dayOfWeekButtonRectTransform = dayOfWeekButton.GetComponent<RectTransform>();

                foreach (var rectTransform in new RectTransform[]
                {
                    autoSelectButtonRectTransform,
                    unSelectButtonRectTransform,
                    enhanceButtonRectTransform,
                    autoSelectImageAreaRectTransform,
                    dayOfWeekButtonRectTransform,
                })
                {
                    // アンカーの上下のminとmaxを変更しないことで画面中央に置くときと違う左右の振り分けを実現する
                    rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, 0.5f);
                    rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, 0.5f);
                }
                // These positions are offsets from each control's anchor, which now lies on the
                // vertical centre line with its own x anchor kept. Every control sits 255 below
                // that line.
                autoSelectButtonRectTransform.anchoredPosition = new Vector2(-515, -255);
                unSelectButtonRectTransform.anchoredPosition = new Vector2(-410, -255);
                enhanceButtonRectTransform.anchoredPosition = new Vector2(250 * -1, -255);
                autoSelectImageAreaRectTransform.anchoredPosition = new Vector2(-675, -255);
                // -250 - 40 evaluates to -290, which is 40 further left than the enhance button's
                // -250, provided both keep the same x anchor.
                dayOfWeekButtonRectTransform.anchoredPosition = new Vector2(-250 - 40, -255);
            }
        }

        /// <summary>
        /// Normal, highlighted and pressed all use one sprite. The only visible change is the
        /// disabled sprite, which appears when UpdateEnhanceCommand makes the button
        /// non-interactable.
        /// </summary>
        void SetButtonImage(Button btn)
        {
            btn.transition = Selectable.Transition.SpriteSwap;
            var atlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.CommonComponentAtlas;
            btn.image.sprite = atlas.GetSprite("Common_Button_04Button_on");
            btn.spriteState = new SpriteState()
            {
                disabledSprite = atlas.GetSprite("Common_Button_15Button_on"),
                highlightedSprite = atlas.GetSprite("Common_Button_04Button_on"),
                pressedSprite = atlas.GetSprite("Common_Button_04Button_on"),
            };
        }

        /// <summary>
        /// state is true when the target cannot be enhanced further, and in that case auto-select
        /// is disabled. Accessory and guardian targets always hide the item-material controls here.
        /// </summary>
        public void UpdateEnhanceCommand(bool state)
        {
            switch (Param.EnhanceTargetType)
            {
                case EnhanceTargetType.Accessory:
                case EnhanceTargetType.Guardian:
                    SwitchInvolveItemMaterial(false);
                    break;
            }
            autoSelectButton.interactable = !state;
            // Only the true case repaints the label. It turns the text white and gives the first
            // two Outline components black at 128/255, which is about 0.5 alpha, so the label
            // needs at least two Outline components. A false state leaves the colours as they
            // were.
            if (state)
            {
                autoSelectButtonText.color = new Color(1, 1, 1, 1);
                var outlines = autoSelectButtonText.GetComponents<Outline>();
                outlines[0].effectColor = new Color(0, 0, 0, 128f / 255f);
                outlines[1].effectColor = new Color(0, 0, 0, 128f / 255f);
            }
        }

        /// <summary>
        /// Requires Target to be a UnitEntity. Example: a unit at max level whose burst level is
        /// not maxed gives false on the unit tab, which keeps auto-select enabled. The same unit
        /// gives true on the item tab, which disables it.
        /// </summary>
        public void UpdateUnitEnhanceCommand()
        {
            var entity = Param.Target as UnitEntity;
            var state = entity.IsMaxLevel();
            if (state && _dialogPanel.IsActiveUnitTab)
            {
                state = entity.IsBurstLevelMax;
            }
            UpdateEnhanceCommand(state);
        }
        /// <summary>
        /// Shows or hides the image area, the order toggle and the day-of-week button together. In
        /// this file only the item-material tab callback turns them on.
        /// </summary>
        void SwitchInvolveItemMaterial(bool isActive)
        {
            autoSelectImageArea.gameObject.SetActive(isActive);
            autoSelectToggle.gameObject.SetActive(isActive);
            dayOfWeekButton.gameObject.SetActive(isActive);
        }
        /// <summary>
        /// ダイアログの切り替えをする際に固定のエリアのみ外しておく
        /// </summary>
        async Task SwitchDialog(UnitDialogEnum dialog)
        {
            // The confirm panels are destroyed on every switch, so each Confirm deploys a fresh
            // one that takes the current target type.
            OnUndeployConfirmPanel();

            switch (dialog)
            {
                case UnitDialogEnum.Select:

                    // The main panel is deployed once and reused, and its observers and tab
                    // callbacks are wired only at creation.
                    if (_dialogPanel == null)
                    {
                        // Its right edge lands at 141 + 843 = 984, beside the side panel that
                        // starts at 981 with width 288.
                        _dialogPanel = await dialogPanelPrefab.Deploy<PartyEnhanceUnitDialogPanel>(dialogPanelPrefab, this, new ListLayoutOption()
                        {
                            MarginLeft = 141,
                            MarginTop = 10,
                            Height = 520,
                            Width = 843,
                            UseCenterAnchor = true,
                        });
                        // The enhance button is shown only while at least one item is selected,
                        // updating whenever the count changes.
                        _dialogPanel.OnSelectedItemListChange.ObserveCountChanged()
                            .Subscribe(count => enhanceButton.gameObject.SetActive(count > 0)).AddTo(_dialogPanel);
                        // Switching tabs re-evaluates the unit's cap, because
                        // UpdateUnitEnhanceCommand checks the burst level only on the unit tab.
                        // The unit tab hides the item-material controls and the item tab shows
                        // them.
                        _dialogPanel.OnUnitMaterialTabActivate = () =>
                        {
                            UpdateUnitEnhanceCommand();

                            SwitchInvolveItemMaterial(false);
                        };
                        _dialogPanel.OnItemMaterialTabActivate = () =>
                        {
                            UpdateUnitEnhanceCommand();

                            SwitchInvolveItemMaterial(true);
                        };
                    }

                    // The same right-hand layout is shared by whichever side panel the target type
                    // needs.
                    var option = new ListLayoutOption()
                    {
                        MarginLeft = 981,
                        MarginTop = 10,
                        Width = 288,
                        Height = 520,
                        UseCenterAnchor = true,
                    };

                    // Only the side panel for the current type is deployed. Panels of other types
                    // stay deployed if they already exist and are hidden further below.
                    switch (Param.EnhanceTargetType)
                    {
                        case EnhanceTargetType.Unit:
                            if (_unitPanel == null)
                            {
                                _unitPanel = await unitPanelPrefab.Deploy<PartyEnhanceUnitDialogUnitPanel>(unitPanelPrefab, this, option);
                            }
                            break;

                        case EnhanceTargetType.Guardian:
                            if (_guardianDetailPanel == null)
                            {
                                _guardianDetailPanel = await guardianDetailPanelPrefab.Deploy<PartyEnhanceNotUnitDetailPanel>(guardianDetailPanelPrefab, this, option);
                            }
                            break;

                        case EnhanceTargetType.Accessory:
                            if (_accessoryDetailPanel == null)
                            {
                                _accessoryDetailPanel = await accessoryDetailPanelPrefab.Deploy<PartyEnhanceNotUnitDetailPanel>(accessoryDetailPanelPrefab, this, option);
                            }
                            break;
                    }

                    break;

                case UnitDialogEnum.Confirm:
                    if (Param.EnhanceTargetType == EnhanceTargetType.Unit)
                    {
                        await OnDeployUnitConfirmPanel();
                    }
                    else
                    {
                        await OnDeployNotUnitConfirmPanel();
                    }
                    // Puts the local dimmer at sibling index 8, which sets where it draws among
                    // this dialog's children.
                    dimmer.transform.SetSiblingIndex(8);
                    break;
            }
            
            // The && operator short-circuits, so SelectedItemList is read only in Select, where
            // _dialogPanel was deployed above.
            enhanceButton?.gameObject.SetActive(dialog == UnitDialogEnum.Select && _dialogPanel.SelectedItemList.Count > 0);
            _dialogPanel?.gameObject.SetActive(dialog == UnitDialogEnum.Select);


            // Each side panel is visible only in Select and only when it matches the current
            // target type.
            _unitPanel?.gameObject.SetActive(dialog == UnitDialogEnum.Select && Param.EnhanceTargetType == EnhanceTargetType.Unit);
            _guardianDetailPanel?.gameObject.SetActive(dialog == UnitDialogEnum.Select && Param.EnhanceTargetType == EnhanceTargetType.Guardian);
            _accessoryDetailPanel?.gameObject.SetActive(dialog == UnitDialogEnum.Select && Param.EnhanceTargetType == EnhanceTargetType.Accessory);
            // The two dimmers swap. Confirm and Result show the local dimmer; Select and Hide show
            // the inherited one.
            var isResultPanel = dialog == UnitDialogEnum.Confirm || dialog == UnitDialogEnum.Result;
            Dimmer.gameObject.SetActive(!isResultPanel);
            dimmer.gameObject.SetActive(isResultPanel);
        }

        async Task OnDeployUnitConfirmPanel()
        {
            if (_unitConfirmPanel == null)
            {
                var option = new LayoutOption()
                {
                    MarginLeft = -411,
                    MarginTop = -20,
                    Width = 840,
                    Height = 665,
                    UseCenterAnchor = true,
                };
                _unitConfirmPanel = await unitConfirmPanelPrefab.Deploy<PartyEnhanceUnitDialogConfirmPanel>(unitConfirmPanelPrefab, this, option);
                // The target type is copied only when the panel is created. The undeploy at the
                // start of SwitchDialog makes each Confirm create a new panel.
                _unitConfirmPanel.EnhanceTargetType = Param.EnhanceTargetType;
            }
        }

        async Task OnDeployNotUnitConfirmPanel()
        {
            if (_notUnitConfirmPanel == null)
            {
                var option = new LayoutOption()
                {
                    MarginLeft = -287,
                    Width = 575,
                    Height = 680,
                    UseCenterAnchor = true,
                };
                _notUnitConfirmPanel = await notUnitConfirmPanelPrefab.Deploy<PartyEnhanceNotUnitDialogConfirmPanel>(notUnitConfirmPanelPrefab, this, option);
                // The target type is copied only at creation, the same way as for the unit confirm
                // panel.
                _notUnitConfirmPanel.EnhanceTargetType = Param.EnhanceTargetType;
            }
        }

        /// <summary>
        /// Nulling the fields after Undeploy is what lets the next Confirm create new panels.
        /// </summary>
        void OnUndeployConfirmPanel()
        {
            if (_unitConfirmPanel != null)
            {
                _unitConfirmPanel.Undeploy(true);
                _unitConfirmPanel = null;
            }
            if (_notUnitConfirmPanel != null)
            {
                _notUnitConfirmPanel.Undeploy(true);
                _notUnitConfirmPanel = null;
            }
        }

        /// <summary>
        /// Removes the guardian and accessory side panels; the unit side panel and the main panel
        /// are not touched here.
        /// </summary>
        void OnUndeployDetailPanel()
        {
            OnUndeployGuardianDetailPanel();
            OnUndeployAccessoryDetailPanel();
        }
        void OnUndeployGuardianDetailPanel()
        {
            if (_guardianDetailPanel != null)
            {
                _guardianDetailPanel.Undeploy(true);
                _guardianDetailPanel = null;
            }
        }
        void OnUndeployAccessoryDetailPanel()
        {
            if (_accessoryDetailPanel != null)
            {
                _accessoryDetailPanel.Undeploy(true);
                _accessoryDetailPanel = null;
            }
        }

        /// <summary>
        /// シナリオ側にボタンを渡して強化へ進ませるときに使用する
        /// </summary>
        public void SendEnhanceButtonToScenario(object obj)
        {
            (obj as Action<Button>)?.Invoke(enhanceButton);
        }

        /// <summary>
        /// On undeploy, the guardian and accessory side panels are removed, so a later deploy
        /// creates them again.
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            OnUndeployDetailPanel();
        }
        /// <summary>
        /// The dialog switches to Confirm first so the confirm panel exists before Show is called
        /// on it. Any exception goes to the shared handler instead of escaping the button's async
        /// handler.
        /// </summary>
        protected async Task ShowConfirm()
        {
            try
            {
                await SwitchDialog(UnitDialogEnum.Confirm);
                // Material ids follow the order in which SelectedEntityList enumerates the
                // selections.
                var materialPlayerUnitIds = new List<long>();
                foreach (var entity in _dialogPanel.SelectedEntityList)
                {
                    materialPlayerUnitIds.Add(entity.GetId());
                }

                var materialItems = _dialogPanel.SelectedMaterialList;

                var partyModel = SceneModel.FindModel<PartyPageModel>();
                var entityList = _dialogPanel.SelectedEntityList.ToList();
                if (Param.EnhanceTargetType == EnhanceTargetType.Unit)
                {
                    await ShowUnitConfirmDialog(
                        _dialogPanel.SelectedItemList,
                        entityList,
                        materialPlayerUnitIds,
                        materialItems
                    );
                }
                else
                {
                    // The non-unit confirm panel takes each selection's left-side display object
                    // instead of the SelectedItem itself.
                    var gameObjectList = _dialogPanel.SelectedItemList.Select(item => item.LeftDisplayGameObject).ToList();
                    await ShowNotUnitConfirmDialog(
                        gameObjectList,
                        entityList,
                        materialPlayerUnitIds,
                        materialItems
                    );
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Instance.Handle(ex);
            }
        }

        /// <summary>
        /// Passes the main panel's BaseEntity as the base, together with the selected items,
        /// entities, ids and the material dictionary unchanged.
        /// </summary>
        async Task ShowUnitConfirmDialog(List<SelectedItem> icons, List<IEnhanceableEntity> entityList, List<long> materialPlayerUnitIds, Dictionary<long, int> materialItems)
        {
            await _unitConfirmPanel.Show(icons, _dialogPanel.BaseEntity, entityList, materialPlayerUnitIds, materialItems);
        }

        async Task ShowNotUnitConfirmDialog(List<GameObject> icons, List<IEnhanceableEntity> entityList, List<long> materialPlayerUnitIds, Dictionary<long, int> materialItems)
        {
            await _notUnitConfirmPanel.Show(icons, _dialogPanel.BaseEntity, entityList, materialPlayerUnitIds, materialItems);
        }

        /// <summary>
        /// A message appears only when the result reports that the friendship point limit was
        /// unlocked.
        /// </summary>
        void ShowEnhanceResultMessageDialog(EnhanceResult result)
        {
            var isOpenLimitBreak = result.unlockFriendshipPointLimit;
            if (isOpenLimitBreak)
            {
                string title = "Lv上限到達報酬";
                string message = "親愛度の上限値が開放されました。";

                SceneModel.View.ShowMessageDialog(title, message);
            }
        }

        /// <summary>
        /// On the unit tab, units are auto-selected; on other tabs, item materials are
        /// auto-selected using the saved toggle flag. Success goes straight to ShowConfirm. Failure
        /// shows an explanation and leaves the selection step open.
        /// </summary>
        async Task autoSelectUnit()
        {
            if (_dialogPanel.IsActiveUnitTab)
            {
                if(_dialogPanel.TryAutoSelectUnit())
                {
                    await ShowConfirm();
                }
                else
                {
                    SceneModel.View.ShowMessageDialog("確認", "合成に使用できるユニットを所持していません。");
                }
            } else
            { 
              if(_dialogPanel.TryAutoSelectMaterial(autoSelectToggle.isOn))
                {
                    await ShowConfirm();
                }
                else
                {
                    SceneModel.View.ShowMessageDialog("確認", "おススメの強化素材を所持していません。\n対象は強化素材ベアとなります。");
                }

            }
        }

        /// <summary>
        /// Success goes straight to ShowConfirm, and failure shows a message that no usable
        /// guardian is owned.
        /// </summary>
        async Task autoSelectGuardian()
        {
          if(_dialogPanel.TryAutoSelectGuardian()) 
            {
                await ShowConfirm();
            }
            else
            {
                SceneModel.View.ShowMessageDialog("確認", "合成に使用できるガーディアンを所持していません。");
            }
        }

        /// <summary>
        /// Handles both weapons and accessories. Failure shows a single message covering both
        /// kinds.
        /// </summary>
        async Task autoSelectAccessory()
        {
            if(_dialogPanel.TryAutoSelectAccessory())
            {
                await ShowConfirm();
            }
            else
            {
                SceneModel.View.ShowMessageDialog("確認", "合成に使用できる武器・アクセサリーを所持していません。");
            }
        }
        /// <summary>
        /// The dimmer's click handler disposes this collection.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// The states SwitchDialog handles: Select lists materials, Confirm shows a confirm panel,
        /// Result pairs with the result dialog, and Hide leaves no panel visible.
        /// </summary>
        public enum UnitDialogEnum
        {
            Select = 0,
            Confirm = 1,
            Result = 2,
            Hide = 3
        }

        /// <summary>
        /// Carries the target, its derived type and an optional close callback. The result handlers
        /// rebuild it with the enhanced entity while keeping OnClose.
        /// </summary>
        public class ShowParameter
        {
            public EnhanceTargetType EnhanceTargetType { get; private set; }

            public IEnhanceableEntity Target { get; set; }

            public Action OnClose { get; set; }

            public ShowParameter(IEnhanceableEntity entity, Action onClose = null)
            {
                OnClose = onClose;
                Target = entity;
                // The checks use exact types, so a subclass of these entity types matches none and
                // keeps the enum's default value. A null entity throws at GetType.
                if (entity.GetType() == typeof(UnitEntity))
                {
                    EnhanceTargetType = EnhanceTargetType.Unit;
                }
                else if (entity.GetType() == typeof(GuardianEntity))
                {
                    EnhanceTargetType = EnhanceTargetType.Guardian;
                }
                else if (entity.GetType() == typeof(AccessoryEntity))
                {
                    EnhanceTargetType = EnhanceTargetType.Accessory;
                }
            }
        }
    }
}

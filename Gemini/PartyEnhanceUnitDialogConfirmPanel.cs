/*
 * Runs the confirmation step of enhancement synthesis. Show takes the chosen base entity, material
 * ids and material items, fills the icon and banner lists, and works out the gold cost. It enables
 * OK only when the player's gold covers that cost. Pressing OK may pass through a high-rarity
 * warning and then a status-raising warning before ShowUnitResultDialog sends the request. The
 * material ids that Show stores are read by both checks and by the request, so OnPanelDeploy and
 * then Show must run before OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Party;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using static GeServerAgent.ServerProvider.Model;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Gemini {
    /// <summary>
    /// Confirmation panel hosted by PartyEnhanceUnitDialog. Any cancel path sends the parent back
    /// to the Select dialog and re-enables OK.
    /// </summary>
    public class PartyEnhanceUnitDialogConfirmPanel : DialogPanelBase<PartyEnhanceUnitDialog, PartyEnhanceUnitDialog.ShowParameter> {
        public override bool UseDialogFrame => true;

        public EnhanceTargetType EnhanceTargetType { get; set; }

        [SerializeField] private Button cancelButton;
        [SerializeField] private UnitEnhanceRarityConfirmDialog rarityConfirmDialog;

        private DoubleDescriptionConfirmDialog _statusRaisingUnitUseConfirmDialog = null;
        [SerializeField] DoubleDescriptionConfirmDialog doubleDescriptionConfirmDialogPrefab;

        [SerializeField] private Text goldValue;

        [SerializeField] private PartyEnhanceUnitDialogUnitPanel unitPanel;

        [SerializeField] private Toggle unitSelectorToggle;
        [SerializeField] private Toggle materialSelectorToggle;

        [SerializeField] private ScrollRect layoutIcon;
        [SerializeField] private ScrollRect layoutBanner;
        [SerializeField] private PartyEnhanceMaterialBanner materialBanner;

        [SerializeField] private BlueLongButtonHolder okButtonHolder;

        private Button _okButton;

        private IEnhanceableEntity _baseEntity;
        /// <summary>
        /// Held by reference from the Show argument and passed unchanged to the cost calculation
        /// and to the enhancement request.
        /// </summary>
        private Dictionary<long, int> _materialItems;

        /// <summary>
        /// Set only when the target is Unit. For other targets it keeps its previous value, which
        /// starts at 0 and is shown as "-".
        /// </summary>
        private int neccessaryMoney;

        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Reused across Show calls. It is cleared and refilled each time, so a new selection
        /// replaces the old one rather than adding to it.
        /// </summary>
        private List<long> _materialPlayerEntityIds = new List<long>();

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
            Title = "強化合成確認";
            goldValue.text = "";

            var partyModel = SceneModel.FindModel<PartyPageModel>();
            if (ScreenUtil.ScreenIsWiderAspectThanDefault()) {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            // Cancel returns to material selection without sending anything.
            cancelButton.OnClick(_ => {
                partyModel.EnhancePanel.SwitchDialog(PartyEnhanceUnitDialog.UnitDialogEnum.Select);
                disposables.Dispose();
            });
            _okButton = okButtonHolder.Deploy(this);
            // Input is blocked and OK is locked before any await, so a second tap cannot start a
            // second request while dialogs load or the request is running.
            _okButton.OnClick(async _ => {
                SceneModel.View.NonAnimationBlock = true;
                _okButton.interactable = false;
                okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);

                // High-rarity materials always show their own warning first. This handler then
                // returns once the dialog is visible, and all remaining work runs in that dialog's
                // callbacks.
                if (ContainsHighRarity()) {
                    var dialog = await DialogComponentBase<UnitEnhanceRarityConfirmDialog.ShowParameter>.DeployAsDialog(rarityConfirmDialog, this);
                    dialog.Show(new UnitEnhanceRarityConfirmDialog.ShowParameter(async () => {
                        if (EnhanceTargetType == EnhanceTargetType.Unit && existsStatusRaisingUnit()) {
                            // The rarity dialog stays open with only its dimmer turned off, and
                            // the status-raising dialog is stacked on top of it. On confirm of
                            // that second dialog the request runs.
                            dialog.Dimmer.gameObject.SetActive(false);
                            await ShowStatusRaisingUnitUseConfirmDialog();
                        } else {
                            dialog.Hide();
                            partyModel.IsTransitionInFrame(false);
                            await ShowUnitResultDialog();
                        }
                    }, () => {
                        // Declining the rarity warning undoes the lock from the OK press and goes
                        // back to selection.
                        _okButton.interactable = true;
                        okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Red);
                        partyModel.EnhancePanel.SwitchDialog(PartyEnhanceUnitDialog.UnitDialogEnum.Select);
                        disposables.Dispose();
                    }, EnhanceTargetType));
                    dialog.Refresh();

                    // Input is unblocked as soon as the dialog is shown, not when the user answers
                    // it.
                    SceneModel.View.NonAnimationBlock = false;
                    return;
                }

                // The status-raising check only runs for unit enhancement, the only target this panel is
                // deployed for; guardians and accessories are confirmed on
                // PartyEnhanceNotUnitDialogConfirmPanel.
                if (EnhanceTargetType == EnhanceTargetType.Unit && existsStatusRaisingUnit()) {
                    await ShowStatusRaisingUnitUseConfirmDialog();
                    SceneModel.View.NonAnimationBlock = false;
                    return;
                }

                // Frame transitions are turned off before the request. ShowUnitResultDialog turns
                // them back on only when the items have expired.
                partyModel.IsTransitionInFrame(false);
                await ShowUnitResultDialog();

                SceneModel.View.NonAnimationBlock = false;
            });

            // Each toggle shows or hides its own list. The subscriptions are added to the base
            // Disposables, not to the local disposables field.
            unitSelectorToggle.OnValueChangedAsObservable().Subscribe(b => layoutIcon.gameObject.SetActive(b))
                .AddTo(Disposables);
            materialSelectorToggle.OnValueChangedAsObservable().Subscribe(b => layoutBanner.gameObject.SetActive(b))
                .AddTo(Disposables);
            return Task.CompletedTask;
        }

        private async Task ShowStatusRaisingUnitUseConfirmDialog() {
            this.SceneModel.View.NonAnimationBlock = true;
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();

            // Deployed lazily on first use and reused on later OK presses, so repeated
            // confirmations do not stack new instances.
            if (this._statusRaisingUnitUseConfirmDialog == null) {
                this._statusRaisingUnitUseConfirmDialog = await DialogComponentBase<DoubleDescriptionConfirmDialog.ShowParameter>.DeployAsDialog(this.doubleDescriptionConfirmDialogPrefab, this);
            }

            this._statusRaisingUnitUseConfirmDialog.Show(
                new DoubleDescriptionConfirmDialog.ShowParameter(
                    onOk: async () => {
                        partyModel.IsTransitionInFrame(false);
                        await this.ShowUnitResultDialog();
                    },
                    onClose: () => {
                        // Closing restores the OK button and returns to selection, the same as
                        // declining the rarity warning.
                        this._okButton.interactable = true;
                        this.okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Red);
                        partyModel.EnhancePanel.SwitchDialog(PartyEnhanceUnitDialog.UnitDialogEnum.Select);
                        this.disposables.Dispose();
                    },
                    titleText: "注意",
                    firstDescription: "「神気の雫」を使用した強化済みのユニットが\n素材として含まれています。",
                    secondDescription: "強化を実行しますか？",
                    executeButtonType: DoubleDescriptionConfirmDialog.ShowParameter.ExecuteButtonType.Enhance));
            
            this._statusRaisingUnitUseConfirmDialog.Refresh();
            this.SceneModel.View.NonAnimationBlock = false;
        }

        protected override void OnPanelUndeploy() {
        }

        public async Task Show(List<SelectedItem> iconObjectList, IEnhanceableEntity baseEntity, List<IEnhanceableEntity> materialEntity, IEnumerable<long> materialPlayerEntityIds, Dictionary<long, int> materialItems) {
            _baseEntity = baseEntity;
            _materialPlayerEntityIds.Clear();
            // The sequence is copied into the list, so later changes to the caller's collection do
            // not change what is checked or sent.
            _materialPlayerEntityIds.AddRange(materialPlayerEntityIds.ToList());
            _materialItems = materialItems;
            // The cost and unit panel load only for unit enhancement. The cast assumes the base
            // entity is a UnitEntity whenever the target type is Unit.
            if (EnhanceTargetType == EnhanceTargetType.Unit) {
                neccessaryMoney = EnhanceUnitService.Instance.GetNecessaryMaterialMoney(_materialPlayerEntityIds, _materialItems);
                var unit = (UnitEntity)_baseEntity;

                unitPanel.Load(unit, materialEntity,materialItems);
            }

            // Children from a previous Show are removed first, so the lists show only the current
            // selection.
            layoutIcon.content.DestroyChildren();
            layoutBanner.content.DestroyChildren();
            iconObjectList.ForEach(selectedItem => {
                // Material entries become banners with a name, a count and a copied icon. Every
                // other entry is copied straight into the icon list.
                if (selectedItem.IsMaterial) {
                    var banner = Object.Instantiate(materialBanner, layoutBanner.content);
                    banner.nameText.text = selectedItem.Name;
                    banner.selectedCountText.text = selectedItem.Num.ToString();

                    var imageRectTransform =
                        Object.Instantiate(selectedItem.LeftDisplayGameObject, banner.itemIconParent).GetComponent<RectTransform>();
                    // The copied icon is resized to the banner's icon slot, so icons of any source
                    // size fit the same space.
                    imageRectTransform.SetSize(banner.itemIconParent.GetComponent<RectTransform>().sizeDelta);
                } else {
                    Object.Instantiate(selectedItem.LeftDisplayGameObject, layoutIcon.content);
                }
            });

            // OK is not set again until this awaited call finishes. Its result is not used here.
            await EnhanceUnitService.Instance.GetGreatSuccessPercent();
            // For example, a cost of 0 shows "-" and a cost of 1500 shows "1500".
            goldValue.text = neccessaryMoney != 0 ? $"{neccessaryMoney}" : "-";
            _okButton.interactable = true;
            okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Red);
            // For example, with 1000 gold and a cost of 1500, OK stays locked and the amount turns
            // red. With 2000 gold it stays enabled.
            if (Money.GetMoneyEntity().Gold < neccessaryMoney) {
                _okButton.interactable = false;
                okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
                goldValue.color = new Color(1, 0, 0, 1);
            }

            // The icon toggle turns on when at least one selected entry is a unit, and its
            // subscription then shows the icon list.
            unitSelectorToggle.isOn = iconObjectList.Any(it => it.IsUnit);
        }
        
        /// <summary>
        /// Sends the enhancement request and applies its result to the party model. Only the Unit
        /// target does any work; other target types fall through and do nothing.
        /// </summary>
        public async Task ShowUnitResultDialog() {
            try {
                var partyModel = this.SceneModel.FindModel<PartyPageModel>();

                switch (EnhanceTargetType) {
                    case EnhanceTargetType.Unit: {
                        var unit = (UnitEntity)_baseEntity;

                        var enhanceResult = await EnhanceUnitService.Instance.EnhanceMaterials(unit.PlayerUnitId,
                            _materialPlayerEntityIds, _materialItems);
                        // Expired items stop the flow before any local state changes: frame
                        // transitions are restored and a message is shown instead of the result.
                        if (enhanceResult.itemUsageState == ItemUsageState.Expired) {
                            partyModel.IsTransitionInFrame(true);
                            this.SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                            break;
                        }

                        // Consumed material units are removed locally before the base unit's new
                        // parameters are applied and the result dialog opens.
                        foreach (var playerUnitId in _materialPlayerEntityIds) {
                            partyModel.InvokeDeleteUnit(playerUnitId);
                        }

                        // ReSharper disable once PossibleInvalidOperationException
                        partyModel.ChangeUnitParamter(enhanceResult.after);

                        partyModel.EnhancePanel.ShowUnitResultDialog(enhanceResult);
                        break;
                    }
                }
            } catch (Exception e) {
                // データ不整合の可能性が高いため
                // システムダイアログが表示されるまで処理をストップしておく
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
            }
        }

        /// <summary>
        /// Checks the stored material ids for units that were enhanced with the status-raising
        /// item. It is only meaningful after Show.
        /// </summary>
        private bool existsStatusRaisingUnit() {
            return StatusRaisingService.Instance.existsStatusRaisingUnit(this._materialPlayerEntityIds);
        }

        /// <summary>
        /// Sends the stored material ids to the rarity check for the current target type. Any other
        /// target type counts as having no high-rarity material.
        /// </summary>
        public bool ContainsHighRarity() {
            switch (EnhanceTargetType) {
                case EnhanceTargetType.Unit:
                    return EnhanceUnitService.Instance.ContainsHighRarityCharacter(_materialPlayerEntityIds);
                case EnhanceTargetType.Guardian:
                    return EnhanceGuardianService.Instance.ContainsHighRarity(_materialPlayerEntityIds);
                case EnhanceTargetType.Accessory:
                    return EnhanceAccessoryService.Instance.ContainsHighRarity(_materialPlayerEntityIds);
                default:
                    return false;
            }
        }
    }
}

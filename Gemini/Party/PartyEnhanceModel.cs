/*
 * A one-way message hub for the party enhancement screen. Each public method pushes its argument
 * into a private UniRx Subject, and the matching On... property exposes that Subject as an
 * IObservable, so views can subscribe but cannot publish. Subjects do not buffer, so a subscriber
 * only receives calls made after it subscribed. isPanel and IsAccessoryPanelDirty are plain shared
 * state that any holder of the model reads and writes.
 */
using System;
using System.Collections.Generic;
using ViewLayer.Enhance;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UniRx;

namespace Gemini.Party {
    public class PartyEnhanceModel {
        /// <summary>
        /// Unlike the subjects below, this ReactiveProperty gives new subscribers its current value
        /// right away, and by default it notifies only when the value actually changes.
        /// </summary>
        public ReactiveProperty<bool> isPanel = new ReactiveProperty<bool>();

        public IObservable<Unit> OnCloseDialog => closeDialog;

        Subject<Unit> closeDialog = new Subject<Unit>();

        public void CloseDialog() {
            closeDialog.OnNext(Unit.Default);
        }

        public IObservable<int> OnShowSkillConfirmDialog => showSkillConfirmDialog;

        Subject<int> showSkillConfirmDialog = new Subject<int>();

        public void ShowSkillConfirmDialog(int medalIndex) {
            showSkillConfirmDialog.OnNext(medalIndex);
        }

        public IObservable<MaterialInfo> OnShowUnitDetailPanel => showUnitDetailPanel;

        Subject<MaterialInfo> showUnitDetailPanel = new Subject<MaterialInfo>();

        public void ShowUnitDetailPanel(MaterialInfo materialInfo) {
            showUnitDetailPanel.OnNext(materialInfo);
        }

        public IObservable<MaterialInfo> OnShowNotUnitDetailPanel => showNotUnitDetailPanel;

        Subject<MaterialInfo> showNotUnitDetailPanel = new Subject<MaterialInfo>();

        public void ShowNotUnitDetailPanel(MaterialInfo materialInfo) {
            showNotUnitDetailPanel.OnNext(materialInfo);
        }

        public IObservable<List<object>> OnShowUnitConfirmDialog => showUnitConfirmDialog;

        Subject<List<object>> showUnitConfirmDialog = new Subject<List<object>>();

        /// <summary>
        /// Subscribers receive the same List instance the caller passed in, so any later change the
        /// caller makes to the list is visible to them.
        /// </summary>
        public void ShowUnitConfirmDialog(List<object> materialList) {
            showUnitConfirmDialog.OnNext(materialList);
        }

        public IObservable<EnhanceResult> OnShowUnitResultDialog => showUnitResultDialog;

        Subject<EnhanceResult> showUnitResultDialog = new Subject<EnhanceResult>();

        public void ShowUnitResultDialog(EnhanceResult result) {
            showUnitResultDialog.OnNext(result);
        }

        public IObservable<EnhanceAccessoryResult> OnShowAccessoryResultDialog => showAccessoryResultDialog;

        Subject<EnhanceAccessoryResult> showAccessoryResultDialog = new Subject<EnhanceAccessoryResult>();

        public void ShowAccessoryResultDialog(EnhanceAccessoryResult result) {
            showAccessoryResultDialog.OnNext(result);
        }

        public IObservable<IEnhanceableEntity> OnShowGuardianResultDialog => showGuardianResultDialog;

        Subject<IEnhanceableEntity> showGuardianResultDialog = new Subject<IEnhanceableEntity>();

        public void ShowGuardianResultDialog(IEnhanceableEntity result) {
            showGuardianResultDialog.OnNext(result);
        }

        public IObservable<PartyEnhanceUnitDialog.UnitDialogEnum> OnSwitchDialog => switchDialog;

        Subject<PartyEnhanceUnitDialog.UnitDialogEnum> switchDialog = new Subject<PartyEnhanceUnitDialog.UnitDialogEnum>();

        public void SwitchDialog(PartyEnhanceUnitDialog.UnitDialogEnum dialog) {
            switchDialog.OnNext(dialog);
        }

        public IObservable<EnhancementId> OnEnhance => enhance;

        Subject<EnhancementId> enhance = new Subject<EnhancementId>();

        /// <summary>
        /// Packs both arguments into one EnhancementId so that subscribers get a single value. For
        /// example, InvokeEnhance(EnhanceTargetType.Unit, id) emits new EnhancementId(Unit, id).
        /// </summary>
        public void InvokeEnhance(EnhanceTargetType type, string id) {
            enhance.OnNext(new EnhancementId(type, id));
        }

        /// <summary>
        /// A plain field with no notification, so readers must check it themselves. Nothing in this
        /// class sets or clears it.
        /// </summary>
        public bool IsAccessoryPanelDirty;
    }
}

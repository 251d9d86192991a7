/*
 * Event hub for the status-raising screen: each public method pushes a value into a UniRx Subject,
 * and the matching On... property exposes it to subscribers, such as the unit panel listening on
 * OnShowUnitDetailPanel. isPanel records whether the unit panel is shown. A Subject does not
 * replay values, so only subscribers attached before a push receive it.
 */
using GeServerAgent.Model.Service.ApiTask.StatusRaising;
using System;
using System.Collections.Generic;
using UniRx;

namespace Gemini.Party {
	public class PartyStatusRaisingModel {
		/// <summary>
		/// Panel表示フラグ.
		/// </summary>
		public ReactiveProperty<bool> isPanel = new ReactiveProperty<bool>();

		//コールバック
		public System.IObservable<Unit> OnCloseDialog => closeDialog;
		private Subject<Unit> closeDialog = new Subject<Unit> ();

		/// <summary>
		/// This only emits a close request; whoever subscribes to OnCloseDialog does the closing.
		/// </summary>
		public void CloseDialog() {
			this.closeDialog.OnNext(Unit.Default);
		}

		public System.IObservable<SelectedStatusRaisingInformation> OnShowUnitDetailPanel => showUnitDetailPanel;
		private Subject<SelectedStatusRaisingInformation> showUnitDetailPanel = new Subject<SelectedStatusRaisingInformation> ();

		public void ShowUnitDetailPanel(SelectedStatusRaisingInformation materialInfomation) {
			this.showUnitDetailPanel.OnNext(materialInfomation);
		}

		public System.IObservable<List<object>> OnShowUnitConfirmDialog => showUnitConfirmDialog;
		private Subject<List<object>> showUnitConfirmDialog = new Subject<List<object>> ();

		/// <summary>
		/// The list is untyped, so subscribers must cast its entries themselves.
		/// </summary>
		public void ShowUnitConfirmDialog(List<object> materialList) {
			this.showUnitConfirmDialog.OnNext(materialList);
		}

		public System.IObservable<StatusRaisingResult> OnShowUnitResultDialog => showUnitResultDialog;
		private Subject<StatusRaisingResult> showUnitResultDialog = new Subject<StatusRaisingResult> ();

		public void ShowUnitResultDialog(StatusRaisingResult result) {
			this.showUnitResultDialog.OnNext(result);
		}

		public System.IObservable<PartyStatusRaisingDialog.DialogEnum> OnSwitchDialog => switchDialog;
		private Subject<PartyStatusRaisingDialog.DialogEnum> switchDialog = new Subject<PartyStatusRaisingDialog.DialogEnum>();

		public void SwitchDialog(PartyStatusRaisingDialog.DialogEnum dialog) {
			this.switchDialog.OnNext(dialog);
		}

		//強化実行のコールバック
		public System.IObservable<global::ViewLayer.StatusRaising.StatusRaisingId> OnStatusRaising => statusRaising;
		private Subject<global::ViewLayer.StatusRaising.StatusRaisingId> statusRaising = new Subject<global::ViewLayer.StatusRaising.StatusRaisingId> ();

		/// <summary>
		/// The string ID is wrapped in a StatusRaisingId before it reaches OnStatusRaising
		/// subscribers.
		/// </summary>
		public void InvokeStatusRaising(string id) {
			this.statusRaising.OnNext(new global::ViewLayer.StatusRaising.StatusRaisingId (id));
		}
	}
}

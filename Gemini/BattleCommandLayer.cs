/*
 * Slides the battle command panels between hidden and shown layouts and keeps the medal board,
 * burst button and guardian button in step with the battle model. Bind must run first. It wires
 * view layer flags, battle logic states and tutorial requests to the layout switch, and it puts
 * every subscription into Disposables. It then snaps the containers to their hidden positions
 * without animation. Each allied unit the battle announces gets its own status panel from
 * BindUnit. The blocker covers input while a slide runs or while the battle view asks for a
 * command block.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using UniRx;
using Gemini.Resource.Sound;
using Gemini.UI.Anim;

namespace Gemini
{
	public class BattleCommandLayer : DeployerBinder
	{
		/// <summary>
		/// Each state maps to one set of container positions in Move(BattleModel, State).
		/// </summary>
		public enum State
		{
			None	,	//　隠し
			Status	,	//　ステータス
			Medal	,	//　メダル選択
			Guardian	//　ガーディアン
		}

		[SerializeField]
		private RectTransform statusPanelLayout;
		[SerializeField]
		private BattleStatusPanel statusPanelPrefab;
		[SerializeField]
		private RectTransform statusPanelContainer;
		[SerializeField]
		private BattleMedalBoard medalBoard;
		[SerializeField]
		private RectTransform burstButtonContainer;
		[SerializeField]
		private Button burstButton;
		[SerializeField]
		private RectTransform guardianButtonContainer;
		[SerializeField]
		private Button guardianButton;
		[SerializeField]
		private BattleGuardianConfirmContent guardianConfirmPrefab;
		[SerializeField]
		private GameObject blocker;

		/// <summary>
		/// Anchored positions for the sliding containers; hidden, the burst and guardian buttons
		/// sit 161 units off to the left and right respectively.
		/// </summary>
		readonly Vector2 showMedalPosition = new Vector2 (0, 0);
		readonly Vector2 hideMedalPosition = new Vector2 (0, -134);
		readonly Vector2 hideStatusPosition = new Vector2 (0, -300);

		readonly Vector2 showBurstButtonPosition = new Vector2 (0, 0);
		readonly Vector2 hideBurstButtonPosition = new Vector2 (-161, 0);

		readonly Vector2 showGuardianButtonPosition = new Vector2 (0, 0);
		readonly Vector2 hideGuardianButtonPosition = new Vector2 (161, 0);

		readonly Vector2 showGuardianPosition = new Vector2 (0, 0);
		readonly Vector2 hideGuardianPosition = new Vector2 (0, -160);

		/// <summary>
		/// Completion subscription of the slide currently in progress.
		/// </summary>
		IDisposable moveDisposable;

		private State state;

		private void Move (BattleModel battle, Vector2 statusPos, Vector2 burstButtonPos, Vector2 guardianButtonPos,Vector2 guardianPos)
		{
			blocker.SetActive (true);

			var moveTime = 0.25f;
			var easion = CurveUtil.Easing.SinEaseInOut;

			// Dropping the earlier completion subscription keeps an interrupted slide from
			// clearing the blocker while the new slide is still moving.
			moveDisposable?.Dispose ();

			var moveStatus = statusPanelContainer.Anim ().MoveTo (statusPos, moveTime, easion);
			var moveBurstButton = burstButtonContainer.Anim ().MoveTo (burstButtonPos, moveTime, easion);
			var moveGuardianButton = guardianButtonContainer.Anim ().MoveTo (guardianButtonPos, moveTime, easion);

			// WhenAll emits only after all three container moves finish, so the blocker stays up
			// for the full 0.25 seconds of a slide.
			moveDisposable = Observable.WhenAll(moveStatus, moveBurstButton, moveGuardianButton).Subscribe (_ => {
				blocker.SetActive (false);
			});
		}

		private void Move(BattleModel battle, State newState)
		{
			// A request for the current state is ignored, so no animation restarts and the blocker
			// is not toggled.
			if (state == newState)
			{
				return;
			}

			state = newState;

			switch (state)
			{
				case State.None:
					Move (battle, hideMedalPosition, hideBurstButtonPosition, hideGuardianButtonPosition, hideGuardianPosition);
					break;
				// Status uses the same hidden layout as None, so switching between the two replays
				// a slide to unchanged positions.
				case State.Status:
					Move (battle, hideMedalPosition, hideBurstButtonPosition, hideGuardianButtonPosition, hideGuardianPosition);
					break;
				case State.Medal:
					Move (battle, showMedalPosition, showBurstButtonPosition, showGuardianButtonPosition, hideGuardianPosition);
					break;
				case State.Guardian:
					// Guardian drops the status container to y = -300, further than the -134 used
					// when the medal board is hidden.
					Move (battle, hideStatusPosition, hideBurstButtonPosition, showGuardianButtonPosition, showGuardianPosition);
					break;
			}
		}

		public override void Bind(SceneModel data)
		{
			this.SceneModel = data;

			var battle = data.FindModel<BattleModel>();

			data.View.OnLayerFlag.Where (lf => lf == ViewLayerFlagName.BattleMedalCommand)
				.Subscribe (_ => Move (battle,State.Medal))
				.AddTo (Disposables);

			// Buffer(2, 1) pairs each layer flag with the one after it, so this fires when a
			// different flag follows BattleMedalCommand. Leaving the medal command then drops
			// the panels back to Status.
			data.View.OnLayerFlag.Buffer (2, 1).Where (s => s.First () == ViewLayerFlagName.BattleMedalCommand && (s.Count < 2 || s[1] != ViewLayerFlagName.BattleMedalCommand))
				.Subscribe (_ => Move(battle, State.Status))
				.AddTo (Disposables);

			// The battle view can raise or lower the blocker on its own, and a slide that finishes
			// later still lowers it.
			battle.View.OnCommandBlock.Subscribe (block => blocker.SetActive (block)).AddTo (Disposables);

			//　メダルボード
			battle.OnState.Where (s => s == BattleLogicState.Command).Subscribe (x => 
			{
				medalBoard.UpdateMedal(battle);
				// Burst is offered only if at least one ally is burstable and not burst-sealed.
				burstButton.interactable = battle.Characters.Any(u => u.IsBurstable && !u.Entity.IsBurstSeal());
				guardianButton.interactable = battle.IsGuardianAvailable;
				
				battle.Tutorial.InvokeCommandShown();
			}).AddTo (Disposables);
			 
			battle.OnState.Where (s => s != BattleLogicState.Command).Subscribe (x => 
			{
				medalBoard.HideBurstMedal();
			}).AddTo (Disposables);

			battle.View.OnUpdateMedalBoard.Subscribe(showBurst =>
			{
				medalBoard.UpdateMedal(battle);
				var burstable = battle.Characters.Any(u => u.IsBurstable);
				burstButton.interactable = battle.Characters.Any(u => u.IsBurstable && !u.Entity.IsBurstSeal());
	            // The burst medal becomes selectable only when the event asks for it and some
	            // character is burstable; this check does not consider the burst seal.
	            medalBoard.SetBurstMedalSelectable(showBurst & burstable);
			}).AddTo(Disposables);

			battle.View.OnShowMedalType.Subscribe(show =>
			{
				medalBoard.ShowMedalType(show);
			}).AddTo(Disposables);

			// The tutorial can force any layout state directly.
			battle.Tutorial.OnBattelCommandLayer.Subscribe (stateFlag => {
				Move (battle, stateFlag);
			}).AddTo (Disposables);

			// バースト発動ボタン
			burstButton.OnClick (x => medalBoard.SetBurstMedalSelectable(!medalBoard.IsBurstMedalSelectable));

			// ガーディアン発動ボタン
			guardianButton.OnClick(x => 
			{
				// Confirming issues a command with the guardian's burst medal, cancelling hides
				// the dialog, and the setup callback fills the received content with the guardian.
				battle.Model.View.ShowConfirmDialog("ガーディアンバースト発動", guardianConfirmPrefab.gameObject, () =>
				{
					battle.ComputeCommand(new BattleCommandEntity(battle.Guardian.Entity, battle.Guardian.Entity.BurstMedal, false));
				},
				() =>
				{
					battle.Model.View.HideCommonDialog();
				},
				(obj, ok, cancel) =>
				{
					var content = obj.GetComponent<BattleGuardianConfirmContent>();
					content.Initialize(battle.Guardian);
				}, null, null, true);
			});

			// Only ally units get status panels.
			battle.OnInitializeUnit.Where(unit => unit.IsAlly).Subscribe(unit => BindUnit(unit, battle)).AddTo(Disposables);

			// The starting layout is set without animation, so a later request for None is skipped
			// because the state already matches.
			state = State.None;
			statusPanelContainer.anchoredPosition = hideMedalPosition;
			burstButtonContainer.anchoredPosition = hideBurstButtonPosition;
			guardianButtonContainer.anchoredPosition = hideGuardianButtonPosition;

			medalBoard.Initialize (battle);
		}

		public void BindUnit(BattleUnit c, BattleModel battle)
		{
			// Every call creates a new panel, and its subscriptions live as long as the layer's
			// Disposables.
			var statusPanel = Instantiate(statusPanelPrefab, statusPanelLayout);
			statusPanel.Initialize (c, c.BattleAttribute.GetIcon ());

			c.OnHP.Subscribe(x => statusPanel.SetHP (x, c.MaxHp)).AddTo(Disposables);
			c.OnBurstGage.Subscribe(x => statusPanel.SetBurst (x)).AddTo(Disposables);
			c.OnStatusEffects.Subscribe(effects =>
				{
					// Effects whose subtype has no icon are dropped from the list.
					var icons = effects.Select (e => battle.Resource.GetIcon (e.SubType ())).Where (i => i != null).Select (i => i.sprite);
					statusPanel.SetBuffDebuffList(icons);
				}).AddTo(Disposables);
			c.OnAddStatusEffect.Subscribe (e => {
				var icon = battle.Resource.GetIcon (e);
				if (icon != null) {
					statusPanel.PushBuffDebuffText (icon.textSprite);
				}
			}).AddTo (Disposables);
			c.OnIsDead.Subscribe(b => statusPanel.gameObject.SetActive(!b)).AddTo(Disposables);
			// Any change to the unit rebuilds the panel from the unit's current data.
			c.OnChanged.Subscribe(_ => statusPanel.Initialize(c, c.BattleAttribute.GetIcon())).AddTo(Disposables);

			// The detail dialog opens only during the Command state, and the button sound plays
			// first.
			statusPanel.DetailButton.OnClickAsObservable ().Where (_ => battle.State == BattleLogicState.Command).Subscribe (_ => {
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySe (SystemSE.Button, 1);
				battle.View.ShowStatusEffectDialog(c);
			}).AddTo (Disposables);

		}
	}
}

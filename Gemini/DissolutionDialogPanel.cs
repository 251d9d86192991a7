/*
 * Lets the player pick which squads of the active party, or of the guest squad set, to break up,
 * and sends that choice to the server. OnPanelDeploy wires the toggle, All, Cancel and OK
 * listeners once. Show runs for each display: it stores the two callbacks and the guest flag, then
 * sets which toggles are selectable and checked. The listeners read those fields only when
 * clicked, so Show has to run before the buttons are used. After confirmation, OK gathers the
 * checked squad numbers, calls the party or guest-squad breakup, and invokes the confirm callback
 * only if that call succeeds.
 */
namespace Gemini
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using GeServerAgent;
	using UniRx;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// DissolutionDialogPanel
	/// </summary>
	public class DissolutionDialogPanel : DialogPanelBase<DissolutionDialog, DissolutionDialog.ShowParameter>
	{
		/// <summary>
		/// Toggle
		/// </summary>
		[SerializeField]
		private Toggle[] _toggles;
		/// <summary>
		/// AllButton
		/// </summary>
		[SerializeField]
		private Button _allButton;
		/// <summary>
		/// Toggle check image
		/// </summary>
		[SerializeField]
		private Image _allImage;
		/// <summary>
		/// Cancel Button
		/// </summary>
		[SerializeField]
		private Button _cacelButton;
		/// <summary>
		/// OK Button
		/// </summary>
		[SerializeField]
		private Button _okButton;

		private System.Action _onConfirm;
		private System.Action _onCancel;

		private bool _isGuestSquad;

		/// <summary>
		/// Indacates that the dialog should be framed.
		/// </summary>
		public override bool UseDialogFrame { get { return true; } }

		/// <summary>
		/// Called when the panel is deployed.
		/// </summary>
		/// <param name="deployer">Component that deploys this component.</param>
		/// <param name="layoutOption">The layout option applied to this component.</param>
		/// <returns>Task.</returns>
		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// 名前
			this.Title = "部隊解散";

			// Toggle OnValueChange
			for (int i = 0; i < this._toggles.Length; i++ )
			{
				// Each listener re-evaluates the All mark and the OK button whenever its toggle
				// changes, including changes made in code by the All button or Show.
				this._toggles[i].onValueChanged.AddListener((v) =>
				{
					// Unchecking clears the All mark at once. Checking sets it only when no
					// selectable toggle is still off; disabled toggles are ignored. For example,
					// with squads 1 and 3 selectable and squad 2 disabled, checking 1 and 3 turns
					// the mark on.
					if (v == false)
					{
						this._allImage.enabled = false;		// 部隊トグルの一つでもチェックが外れていたらAllチェック外す
					}
					else if (this._toggles.All(t => ((t.interactable == false) || (t.isOn == true))))
					{
						this._allImage.enabled = true;		// 全てのチェックボックスにチェックが入ればAllにもチェック
					}

					// OK stays disabled while nothing is checked, so a confirmation with an empty
					// selection can't be started from here.
					this._okButton.interactable = this._toggles.Any(t => t.isOn == true);
				});
			}

			// allButton押し
			this._allButton.onClick.AddListener(() =>
			{
				// The mark is flipped first, and its new state is then copied to every selectable
				// toggle. Disabled toggles keep their state.
				this._allImage.enabled = !this._allImage.enabled;		// チェックボックス更新

				for (int i = 0; i < _toggles.Length; i++)
				{
					if (_toggles[i].interactable == true)
					{
						_toggles[i].isOn = _allImage.enabled;	// トグルにチェック付ける
					}
				}
			});

			// cancelボタン押し
			this._cacelButton.OnClick(btn => {
				this._onCancel?.Invoke();
			});

			// OKボタン押し
			this._okButton.OnClick(btn => {
				var title = "パーティー解散";
				var message = "パーティーを解散します。よろしいですか？";
				if (_isGuestSquad)
				{
					title = "ゲスト部隊解散";
					message = "ゲスト部隊を解散します。よろしいですか？";
				}

				this.SceneModel.View.ShowConfirmDialog(title, message,
					async () =>
					{
						// Squad numbers are 1-based: checked toggles 0 and 2 produce [1, 3].
						List<int> breakUpNumbers = new List<int>();
						for (int i = 0; i < 5; i++)
						{
							if (this._toggles[i].isOn == true)
							{
								breakUpNumbers.Add(i + 1);
							}
						}

						// 解散処理を行う
						try
						{
							if (_isGuestSquad)
							{
								await ServerProvider.Model.GuestSquad.BreakupSquads(breakUpNumbers);
							}
							else
							{
								await ServerProvider.Model.Party.BreakupSquads(breakUpNumbers);
							}

							// This is reached only when the breakup call didn't throw. On failure
							// the exception goes to ExceptionHandler, and the confirm callback,
							// which also hides the dialog, is skipped.
							this._onConfirm?.Invoke();
						}
						catch (Exception _e)
						{
							SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(_e);
						}
					});
			});

			return Task.CompletedTask;
		}

		/// <summary>
		/// 表示
		/// </summary>
		/// <param name="onConfirm"></param>
		/// <param name="onCacel"></param>
		/// <param name="isGuestSquad"></param>
		public void Show(System.Action onConfirm, System.Action onCacel, bool isGuestSquad)
		{
			this._onConfirm = onConfirm;
			this._onCancel = onCacel;
			this._isGuestSquad = isGuestSquad;

			// toggleの切り替え
			if (_isGuestSquad)
			{
				foreach (var toggle in this._toggles)
				{
					toggle.interactable = true;
					toggle.isOn = true;
				}
			}
			else
			{
				var squads = ServerProvider.Model.Party.GetSquads(ServerProvider.Model.Party.ActivePartyNumber);
				for (int i = 0; i < squads.Count; i++)
				{
					// ユーザーパーティの1部隊目はユニットが2体以上いる時
					if (ServerProvider.Model.Party.ActivePartyNumber == 1 && i == 0)
					{
						// In party 1, the first squad can be selected only when it has at least
						// two units. In other parties any squad with one or more units can be
						// selected. A one-unit first squad is therefore disabled in party 1 but
						// enabled in party 2.
						this._toggles[i].interactable = squads[i].GetAllUnits().Count > 1;
					}
					else
					{
						this._toggles[i].interactable = squads[i].GetAllUnits().Count > 0;
					}
					// Setting isOn fires the toggle listeners, but the block below then overwrites
					// the All mark and OK state for the whole panel.
					this._toggles[i].isOn = this._toggles[i].interactable;
				}
			}

			// AllButton切り替え
			if (this._toggles.Any(t => t.interactable == true))
			{
				this._allButton.interactable = true;	// toggleが1つでも選択可能ならAllButton選択可能
				this._allImage.enabled = true;
				this._okButton.interactable = true;	// OKボタンを選択可能に
			}
			else
			{
				this._allButton.interactable = false;
				this._allImage.enabled = false;
				this._okButton.interactable = false;
			}
		}

		/// <summary>
		/// Called when the panel is undeployed.
		/// </summary>
		protected override void OnPanelUndeploy()
		{
		}
	}
}

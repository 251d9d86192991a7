/*
 * Shows a raid event's scores and reward list and lets the player claim every claimable reward of
 * the current type at once. Initialize stores the show parameter, fills the personal score and
 * button labels, picks the personal reward type and wires the close and bulk-receive buttons.
 * OnDefeat and OnDamage fetch the reward state for their tab and pass it to AddIcon, which redraws
 * the score area and rebuilds one icon per reward state. buldReceive claims rewards for
 * CuttrntRaidRewardType, which the tab handlers also set, then shows any items through
 * ShowRewardDialog, redraws through AddIcon and resets the matching claimable counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service.ApiTask.RaidEvent;
using GeServerAgent.Model.Service.ApiTask.Raid;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using Gemini.Resource.Sound;

namespace Gemini.Raid
{
	public class EventRaidRewardDialogPanel : DialogPanelBase<EventRaidRewardDialog, EventRaidRewardDialog.ShowParameter>
	{
		[SerializeField] Text privateScoreLabel;
		[SerializeField] Text privateScore;
		[SerializeField] GameObject publicScoreArea_Toumetsu;
		[SerializeField] Text totalDamage;
		[SerializeField] GameObject publicScoreArea_Senmetsu;
		[SerializeField] Text DefeatCount;
		[SerializeField] Slider DefeatCountSlider;
		[SerializeField] Text FinishText;
		[SerializeField] Button closeButton;
		[SerializeField] Button receiveOnButton;
		[SerializeField] Button receiveOffButton;
		[SerializeField] EventRaidRewardIcon eventRaidRewardIconPrefab;
		[SerializeField] Image listBlock;
		[SerializeField] Text privateRewardButtonLabel;
		[SerializeField] Text publicRewardButtonLabel;

		/// <summary>
		/// Set by Initialize and read through Param.RaidEvent by AddIcon, buldReceive and the tab
		/// handlers, so Initialize has to run before any of them.
		/// </summary>
		private EventRaidRewardDialog.ShowParameter Param;

		[SerializeField] Toggle DefeatToggle;
		[SerializeField] Toggle DamageToggle;
		[SerializeField] ScrollRect ScrollView;

		/// <summary>
		/// The icons now in the list. AddIcon destroys and replaces all of them on each call, and
		/// buldReceive only sends a request if one of them is receivable.
		/// </summary>
		List<EventRaidRewardIcon> eventRaidRewardIcos = new List<EventRaidRewardIcon>();
		/// <summary>
		/// Reward type of the active tab. Initialize sets the personal type, OnDefeat and OnDamage
		/// overwrite it, and buldReceive sends it to the server and uses it to pick which counter
		/// to reset.
		/// </summary>
		RaidRewardType CuttrntRaidRewardType;

		public override bool UseDialogFrame => true;
		/// <summary>
		/// Claimable reward counters, seeded from the show parameter. Icon receive callbacks lower
		/// them by one per claim, and buldReceive sets the counter for the current type to the
		/// server's receivable count.
		/// </summary>
		public int acceptableDiscoverDefeatRewardQuantity { get; set; }
		public int acceptableTotalDamageRewardQuantity { get; set; }

		public void Initialize(EventRaidRewardDialog.ShowParameter param)
		{
			this.Param = param;

			this.privateScore.text = Param.RaidEvent.GetPrivateScore().ToString();
			this.privateScoreLabel.text = Param.RaidEvent.GetScoreLavel(true);
			// BATTLE events use BATTLE_PERSONAL_REWARD, and every other event type falls to
			// BOSS_PERSONAL_REWARD; the two button labels below follow the same split.
			CuttrntRaidRewardType = Param.RaidEvent.RaidEventType == RaidEventType.BATTLE ? RaidRewardType.BATTLE_PERSONAL_REWARD : RaidRewardType.BOSS_PERSONAL_REWARD;
			privateRewardButtonLabel.text = Param.RaidEvent.RaidEventType == RaidEventType.BATTLE ? "発見撃破報酬" : "個人撃破報酬";
			publicRewardButtonLabel.text = Param.RaidEvent.RaidEventType == RaidEventType.BATTLE ? "全体ダメージ報酬" : "全体撃破報酬";
			acceptableDiscoverDefeatRewardQuantity = Param.AcceptableDiscoverDefeatRewardQuantity;
			acceptableTotalDamageRewardQuantity = Param.AcceptableTotalDamageRewardQuantity;

			closeButton.OnClick(_ => {
				_parentDialog.FadeOut();
			});

			receiveOnButton.OnClick(async _ => {
				await this.buldReceive();
			});

		}

		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			return Task.CompletedTask;
		}

		protected override void OnPanelUndeploy()
		{
		}


		public void AddIcon(RaidEventRewardTaskResult result)
		{
			// New icons are parented to the content of the first ScrollRect found under this
			// panel.
			var RewardWindow = GetComponentInChildren<ScrollRect>().content;
			var content = RewardWindow.transform;
			var grid = GetComponentInChildren<GridLayoutGroup>();

			// BATTLE shows only the total damage area and BOSS only the remaining count area; any
			// other type hides both.
			publicScoreArea_Toumetsu.SetActive(Param.RaidEvent.RaidEventType == RaidEventType.BATTLE);
			publicScoreArea_Senmetsu.SetActive(Param.RaidEvent.RaidEventType == RaidEventType.BOSS);

			switch (Param.RaidEvent.RaidEventType.Value)
			{
				case RaidEventType.BATTLE:
					totalDamage.text = string.Format("{0:#,0}", result.PublicScore);
					break;
				case RaidEventType.BOSS:
					// Remaining count is the target minus the public score, floored at zero. With
					// target 100 and score 30, remainder is 70 and the slider 0.7; with score 120,
					// remainder is 0, the slider 0 and the finish text shows.
					long remainder = Param.RaidEvent.TargetValue - result.PublicScore < 0 ? 0 : Param.RaidEvent.TargetValue - result.PublicScore;
					DefeatCount.text = string.Format("{0:#,0}", remainder);
					float value = (float)remainder / (float)Param.RaidEvent.TargetValue;
					DefeatCountSlider.value = 1f < value ? 1f : value;
					FinishText.gameObject.SetActive(remainder <= 0);
					break;
				default:
					break;
			}

			// Old icons are destroyed first so repeated calls, one per tab switch or claim, do not
			// stack duplicate icons.
			eventRaidRewardIcos.ForEach(i =>
			{
				GameObject.Destroy(i.gameObject);
			});
			eventRaidRewardIcos.Clear();

			foreach (RaidEventRewardStateResponse rewardState in result.RaidEventRewardStateList)
			{
				var eventRaidRewardIcon = GameObject.Instantiate(eventRaidRewardIconPrefab, content);
				eventRaidRewardIcon.ShowRewardDialog = this.ShowRewardDialog;
				// Personal reward types lower the discover/defeat counter, public damage and stage
				// types lower the total damage counter, and any other type changes neither.
				eventRaidRewardIcon.OnClickReceiveButton = (rewardType, receiveQuantity) =>
				{
					switch (rewardType)
					{
						case RaidRewardType.BATTLE_PERSONAL_REWARD:
						case RaidRewardType.BOSS_PERSONAL_REWARD:
							acceptableDiscoverDefeatRewardQuantity--;
							break;
						case RaidRewardType.BATTLE_PUBLIC_REWARD:
						case RaidRewardType.BOSS_STAGE_REWARD:
							acceptableTotalDamageRewardQuantity--;
							break;
					}
				};
				eventRaidRewardIcon.Initialize(rewardState, Param.RaidEvent.RaidEventId, this.SceneModel);
				eventRaidRewardIcos.Add(eventRaidRewardIcon);
			}

			//受け取り可能な報酬があるかどうか
			receiveOnButton.gameObject.SetActive(eventRaidRewardIcos.Any(r => r.RewardState.receivable));
		}

		public async Task buldReceive()
		{
			// With nothing receivable the method returns at once: no request, no input block, no
			// counter change.
			if (eventRaidRewardIcos.Any(r => r.RewardState.receivable))
			{
				// Input is blocked from the request until the list and button are refreshed. An
				// exception from the await releases the block before it propagates.
				SceneModel.View.NonAnimationBlock = true;
				RaidEventRewardTaskResult result;
				try
				{
					result = await RaidEventService.Instance.BuldReceiveReward(CuttrntRaidRewardType, Param.RaidEvent.RaidEventId);
				}
				catch
				{
					SceneModel.View.NonAnimationBlock = false;
					throw;
				}

				// An expired result only adds a message; the reward dialog, the redraw and the
				// counter reset below still run.
				if (result.itemReceiveState == ItemReceiveState.Expire)
				{
					//期限切れだったら確認ダイアログを出す
					SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています");
				}


				//報酬があったら表示する
				if (result.RewardItems.Any())
				{ 
					ShowRewardDialog(result.RewardItems);
				}

				//表示の更新
				AddIcon(result);

				SceneModel.FindModel<HomeModel>().RefreshParameter();

				//受け取り可能な報酬があるかどうか
				receiveOnButton.gameObject.SetActive(result.RaidEventRewardStateList.Any(r => r.receivable));
				SceneModel.View.NonAnimationBlock = false;

				//受取可能報酬数を再設定する
				int receiveQuantity = result.RaidEventRewardStateList.Where(rewardState => rewardState.receivable).Count();
				// The counter for the type just claimed becomes the number of states still
				// receivable; for example 5 states with 2 receivable sets it to 2. The other
				// counter is left as is.
				switch (CuttrntRaidRewardType)
				{
					case RaidRewardType.BATTLE_PERSONAL_REWARD:
					case RaidRewardType.BOSS_PERSONAL_REWARD:
						acceptableDiscoverDefeatRewardQuantity = receiveQuantity;
						break;
					case RaidRewardType.BATTLE_PUBLIC_REWARD:
					case RaidRewardType.BOSS_STAGE_REWARD:
						acceptableTotalDamageRewardQuantity = receiveQuantity;
						break;
				}
			}
		}

		[SerializeField] GameObject bonusPanel;
		[SerializeField] TextIcon textIconBase;

		/// <summary>
		/// Opens a message dialog around bonusPanel; its setup callback fills the panel's grid with
		/// one TextIcon per reward item, scaled to 0.75.
		/// </summary>
		public void ShowRewardDialog(List<RaidRewardItem> rewardItems)
		{
			float iconScale = 0.75f;

			SceneModel.View.ShowMessageDialog
			(
				"報酬", bonusPanel.gameObject,
				//okコールバック
				() =>
				{
					var disposable = Observable.ReturnUnit()
					.Delay(TimeSpan.FromSeconds(0.5))
					.Subscribe(_ =>
					{
		
					});
				}
				,
				//normalコールバック
				(gameObj, close) =>
				{
					var scrollRect = gameObj.GetComponentInChildren<ScrollRect>();
					var RewardWindow = scrollRect.content;
					var content = RewardWindow.transform;

					var grid = gameObj.GetComponentInChildren<GridLayoutGroup>();

					RectTransform rect;
					List<TextIcon> icons = new List<TextIcon>();
					gameObj.gameObject.SetActive(true);

					foreach (var r in rewardItems)
					{
						var item = ItemService.Instance.GetMasterItem((ItemType)r.item_type, r.item_id, r.quantity);

						var icon = GameObject.Instantiate<TextIcon>(textIconBase);
						//アイコン初期化
						icon.Initialize(item, content.transform);
						icon.gameObject.SetActive(true);

						//報酬の大きさ調整
						rect = icon.GetComponent<RectTransform>();
						// The cell grows to fit the largest icon so far, with height measured at
						// the 0.75 scale. A 100x100 cell and a 120x160 icon give 120x120.
						grid.cellSize = new Vector2(
							Mathf.Max(grid.cellSize.x, rect.sizeDelta.x),
							Mathf.Max(grid.cellSize.y, rect.sizeDelta.y * iconScale)
							);
						icon.GetComponent<RectTransform>().localScale = new Vector3(iconScale, iconScale, iconScale);

						//リストに追加
						icons.Add(icon);
					}

					// The scroll is moved after two frames so the grid layout has placed the new
					// icons; a y of 0 puts the view at the bottom.
					Observable.ReturnUnit()
					.DelayFrame(2)
					.Subscribe(_ =>
					{
						scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, 0);
					});
				}
				, null,
				true, true, false
			);
		}

		/// <summary>
		/// Acts only when the toggle is on, so the change that turns it off does nothing. It loads
		/// the defeat-side reward type, hides the list block and re-enables scrolling before
		/// rebuilding the icons.
		/// </summary>
		public async void OnDefeat()
		{
			if (DefeatToggle.isOn)
			{
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button, 1f);
				SceneModel.View.NonAnimationBlock = true;
				CuttrntRaidRewardType = RaidEventService.Instance.GetRewardTypeByRaidEvent(Param.RaidEvent, true);
				RaidEventRewardTaskResult result = await RaidEventService.Instance.GetEventRewardState(CuttrntRaidRewardType, Param.RaidEvent.RaidEventId);
				listBlock.gameObject.SetActive(false);
				ScrollView.enabled = true;

				//表示の更新
				AddIcon(result);
				SceneModel.View.NonAnimationBlock = false;
			}
		}

		public async void OnDamage()
		{
			if (DamageToggle.isOn)
			{
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button, 1f);
				RaidEventRewardTaskResult result;
				SceneModel.View.NonAnimationBlock = true;
				CuttrntRaidRewardType = RaidEventService.Instance.GetRewardTypeByRaidEvent(Param.RaidEvent, false);
				result = await RaidEventService.Instance.GetEventRewardState(CuttrntRaidRewardType, Param.RaidEvent.RaidEventId);
				var rewards = result;

				// Without the minimal damage, the block covers the list, scrolling is turned off
				// two frames later and the receive button is hidden; the later SetActive overrides
				// the one made inside AddIcon.
				listBlock.gameObject.SetActive(!rewards.HasDoMinimalDamage);

				AddIcon(rewards);
				Observable.ReturnUnit()
					.DelayFrame(2)
					.Subscribe(_ =>
					{

						ScrollView.enabled = rewards.HasDoMinimalDamage;
					});

				receiveOnButton.gameObject.SetActive(rewards.HasDoMinimalDamage);
				SceneModel.View.NonAnimationBlock = false;
			}
		}

	}

}

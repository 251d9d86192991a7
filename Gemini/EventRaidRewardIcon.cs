/*
 * Builds one row of the raid event reward list. Initialize turns the reward's first item into an
 * item or unit icon plus caption, sets the receive buttons from the server state and wires the
 * receive button. Clicking claims the reward through the private or public raid API, chosen by
 * reward type. It then raises the reward dialog and receive callbacks, refreshes the home
 * parameters and flips the row to its received look.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UniRx;
using System;
using GeServerAgent.Model.Service.ApiTask.RaidEvent;
using GeServerAgent.Model.Service.ApiTask.Raid;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;

namespace Gemini
{
	/// <summary>
	/// イベントレイド報酬アイコンクラス
	/// </summary>
	public class EventRaidRewardIcon : IconBase {
		[SerializeField]
		private GameObject itemIcon;

		[SerializeField]
		private Text rewardName;

		[SerializeField]
		private Text itemName;

		[SerializeField]
		private Button receiveButtonOff;

		[SerializeField]
		private Button receiveButtonOn;

		/// <summary>報酬情報</summary>
		public RaidEventRewardStateResponse RewardState { get; set; }

		/// <summary>報酬演出</summary>
		public Action<System.Collections.Generic.List<RaidRewardItem>> ShowRewardDialog { get; set; }

		/// <summary>報酬受け取りクリック</summary>
		public Action<RaidRewardType,int> OnClickReceiveButton { get; set; }

		/// <summary>アイコン生成</summary>
		/// <param name="rewardState"></param>
		/// <param name="raidEventId"></param>
		public void Initialize(RaidEventRewardStateResponse rewardState , long raidEventId , SceneModel model) {
			RewardState = rewardState;

			RewardEntity reward = ItemService.Instance.GetReward(rewardState.RewardId);

			// Only the first item of the reward decides the icon and the item name.
			var item = reward.Items[0];
			var type = item.ItemType;
			switch (type) {
				// 部隊
				case ItemType.Squad: {
					// Squad rewards get a unit icon built from a new empty unit entity for the
					// master id, not an item icon.
					var masterItem = UnitService.Instance.CreateEmptyUnitEntity(item.Id, 1, 1);
					var icon = UnitIcon.GetInstance(masterItem, itemIcon.transform, true, true);
					icon.IsMaxStatusCautionVisible = true;
					itemName.text = masterItem.UnitName;
					break;
				}
				default: {
					var masterItem = ItemService.Instance.GetMasterItem(item.ItemType , item.Id , item.Quantity);
					var icon = CommonComponentPrefabCache.Instance.MakeItemIcon(itemIcon.transform, masterItem, false, true);
					// Quantity is hidden on the icon because the caption carries it: a name A with
					// quantity 3 becomes "Ax3".
					icon.ShowItemQuantity(false);
					itemName.text = string.Format("{0}x{1}" , masterItem.Name , masterItem.Quantity);
					break;
				}
			}
			rewardName.text = reward.Label;
			// Exactly one of the two buttons is visible: the off button once received, otherwise
			// the on button, which can be pressed only while Receivable is true.
			receiveButtonOff.gameObject.SetActive(rewardState.Received);
			receiveButtonOn.gameObject.SetActive(!rewardState.Received);
			receiveButtonOn.interactable = rewardState.Receivable;
			receiveButtonOn.OnClick(async (_) => {
				// Reward types other than the four listed keep this default result and make no API
				// call.
				RaidEventRewardTaskResult result = new RaidEventRewardTaskResult();
				switch (rewardState.RewardType) {
					case RaidRewardType.PrivateBossReward:
					case RaidRewardType.PrivateAreaReward: {
						result = await RaidEventService.Instance.ReceivePrivateReward(rewardState.event_rward_id, raidEventId);
						break;
					}
					case RaidRewardType.PublicBossReward:
					case RaidRewardType.PublicAreaReward: {
						result = await RaidEventService.Instance.ReceivePublicReward(rewardState.event_rward_id , raidEventId);
						break;
					}
				}

				// An expired result shows a notice but does not stop the rest of the handler.
				if (result.itemReceiveState == ItemReceiveState.Expired) {
					model.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています");
				}

				if (result.RewardItems.Any()) {
					ShowRewardDialog.Invoke(result.RewardItems);
				}

				OnClickReceiveButton?.Invoke(rewardState.RewardType , 1);

				model.FindModel<HomeModel>().RefreshParameter();

				// The buttons are switched locally to the received look, and RewardState itself is
				// not updated.
				receiveButtonOn.gameObject.SetActive(false);
				receiveButtonOff.gameObject.SetActive(true);
			} , 0.5f);
		}

		/// <summary>リフレッシュ</summary>
		public void Refresh() {
			
		}

		/// <summary>解放</summary>
		public override void Dispose() {
			base.Dispose();
		}

		protected override void OnSelect() {
		}

		protected override void OnUnselect() {
		}
	}
}

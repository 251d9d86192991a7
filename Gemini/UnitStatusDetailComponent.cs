/*
 * Fills a unit detail panel with level, experience, limit-break marks, stats with bonuses added,
 * affection and equipped accessory and weapon icons. OnDeploy must run first: it creates the fixed
 * icon slots and decides from isPlayerUnit and the current scene whether clicks open the selection
 * dialog. LoadAsync or LoadUnitAsync then writes one unit into the widgets and keeps it in
 * _currentUnit. Clicking a slot opens AccessoryIconListDialog, whose callback calls Equip; Equip
 * sends the change to the server, reloads the unit, redraws through LoadUnitAsync and notifies the
 * party page.
 */
using GeServerAgent;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Gemini.Party;
using Gemini.Resource.Sound;

namespace Gemini
{
	/// <summary>
	/// 絆詳細画面
	/// 
	/// 絆詳細画面をユニット詳細部分と二分割したUI
	/// </summary>
	public class UnitStatusDetailComponent : DeployableComponentBase, IDetailComponent
	{
		[SerializeField]
		private Text levelText;

		[SerializeField]
		private Text nextLevelExpText;

		[SerializeField]
		private Slider expSlider;

		[SerializeField]
		private Image[] uncapImages;

		[SerializeField]
		private Text hpText;

		[SerializeField]
		private Text attackText;

		[SerializeField]
		private Text defenceText;

		[SerializeField]
		private Text activityText;

		[SerializeField]
		private GameObject accessoryRoot;

		[SerializeField]
		private GameObject weaponRoot;

		[SerializeField]
		private UnitHeartIcon unitHeartIcon;

		[SerializeField]
		private Button presentButton;

		[SerializeField]
		private GameObject lockPanelObject;
		[SerializeField]
		private GameObject weaponLockPanelObject;
		public GameObject LockPanelObject { get { return lockPanelObject; } }
		public GameObject WeaponLockPanelObject { get { return weaponLockPanelObject; } }
		[SerializeField]
		private AccessoryIconListDialog accessoryIconListDialogPrefab;
		[SerializeField]
		private Text maxStatusCautionText;
		[SerializeField]
		private GameObject slider;
		public Text MaxStatusCautionIsVisible { get { return maxStatusCautionText; } }

		/// <summary>
		///  アクセサリリストを
		/// 　見ているか操作ユニットを見ているか
		/// 　を判定する事に使用
		/// </summary>
		public bool IsPlayerUnit { set { isPlayerUnit = value; } }
		/// <summary>
		/// Holds the open selection dialog; while it is non-null, OnClickEquipmentIcon returns
		/// without opening another.
		/// </summary>
		private AccessoryIconListDialog DialogPanel;
		private List<AccessoryIcon> accessoryList = new List<AccessoryIcon>();
		private List<AccessoryIcon> weaponList = new List<AccessoryIcon>();
		/// <summary>
		/// Read by the equip callback when it runs, not when the dialog opens, so it reflects the
		/// latest LoadUnitAsync.
		/// </summary>
		private UnitEntity _currentUnit = null;		// 今表示しているユニット

		/// <summary>
		/// Slot counts used only by OnDeploy to build the icon rows: five accessory icons and one
		/// weapon icon.
		/// </summary>
		private const int AccessoryMaxSlot = 5;
		private const int WeaponMaxSlot = 1;
		/// <summary>
		/// Read once in OnDeploy to wire click handlers, so the IsPlayerUnit setter must be used
		/// before deploy to affect them.
		/// </summary>
		private bool isPlayerUnit = true;   
		public async Task LoadAsync(DetailDialogArgs args)
		{
			DetailDataType type = args.dataType;
			if (type == DetailDataType.PlayerUnit)
			{
				// A unit passed in the args wins; otherwise it is looked up by dataId. Other data
				// types load nothing.
				var unit = args.unit ?? ServerProvider.Model.Unit.GetUnit(args.dataId);
				await LoadUnitAsync(unit);
			}
		}
		/// <summary>
		/// ユニット情報の設定
		/// </summary>
		/// <param name="unit">Unit.</param>
		public async Task LoadUnitAsync(UnitEntity unit)
		{
			// Any owner other than GUEST counts as owned here, so bonus values are added below.
			bool isOwnerUnit = unit.Owner != UnitConfig.UnitOwner.GUEST;
			int level;

			var plusValueGuest = new UnitPlusValueEntity();

			//Originのユニットデータを表示する場合に必要
			bool isUpdateUnit = unit.PlayerUnitId.Value > 0;  
			// For a unit that is not the player's own but has a positive PlayerUnitId, the live
			// copy is fetched from FriendService. Guest bonuses are computed only for non-GUEST
			// owners, and the fetched unit replaces the argument only when its UnitId is positive.
			if (!unit.IsPlayerOwnUnit && isUpdateUnit) {
				UnitEntity otherUnit = await FriendService.Instance.GetPlayerUnit(unit.PlayerUnitId);
				if (isOwnerUnit) {
					plusValueGuest.Add (await GetGuestPlusValue (otherUnit));
				}
				if (otherUnit.UnitId.Value > 0) { 
					unit = otherUnit;
				}
			}
			_currentUnit = unit;

			var detailModel = SceneModel.FindModel<DetailModel>();
			levelText.text = $"{unit.Level}/{unit.MaxLevel}";
			// A dash is shown at max level and also when there is no positive PlayerUnitId.
			if (unit.IsMaxLevel() || !isUpdateUnit)
			{
				nextLevelExpText.text = "－";
			}
			else
			{
				nextLevelExpText.text = (unit.NextLevelInitialExp - unit.Exp).ToString();
			}
			// Fills the bar by progress within the current level. For example, level start 100,
			// next level 300 and exp 250 give (250-100)/(300-100) = 0.75; at max level it is
			// pinned to 1.
			expSlider.value = unit.IsMaxLevel() ? 1 : System.Convert.ToSingle(unit.Exp - unit.CurrentLevelInitialExp) / System.Convert.ToSingle(unit.NextLevelInitialExp - unit.CurrentLevelInitialExp);
			// Always visits four images, so uncapImages needs at least four entries; UncapCount 2
			// lights images 0 and 1.
			for (int i = 0; i < 4; i++)
			{
				uncapImages[i].gameObject.SetActive(i < unit.UncapCount);
			}

			SecretInt hp = unit.HitPoint;
			SecretInt attack = unit.Attack;
			SecretInt defense = unit.Defense;
			SecretInt activity = unit.Activity;

			if (isOwnerUnit)
			{
				// プレイヤー所有ユニットの場合は加算値を適用
				level = 0;
				// Own units take bonuses from UnitService; other owned units use the temple,
				// friendship and accessory total built earlier.
				var plusValue = unit.IsPlayerOwnUnit ? UnitService.Instance.GetUnitPlusValue(unit) : plusValueGuest;
				hp += plusValue.HitPointPlus;
				attack += plusValue.AttackPlus;
				defense += plusValue.DefensePlus;
				activity += plusValue.ActivityPlus;
				if (isPlayerUnit)
				{
					unitHeartIcon.SetUnit(unit.UnitId);
				}
				else
				{
					// Clamps the level passed to setAccessoryList at 5; a BurstMedalLevel of 7
					// becomes 5.
					level = unit.BurstMedalLevel < 5 ? unit.BurstMedalLevel : 5;
					unitHeartIcon.SetValue(unit.Friendship, unit.MaxFriendship);
				}
			}
			else
			{
				// GUEST units get the same fixed value as current and maximum, and their accessory
				// count becomes the level argument below.
				unitHeartIcon.SetValue(10000, 10000);
				level = unit.Accessories.Count;
			}

			hpText.text = hp.ToString();
			attackText.text = attack.ToString();
			defenceText.text = defense.ToString();
			activityText.text = activity.ToString();

			// アクセサリー情報
			AccessoryIcon.setAccessoryList(accessoryList, unit, level, isOwnerUnit);
			AccessoryIcon.setWeaponList(weaponList, unit);

			// 邸宅へ送る
			presentButton.onClick.RemoveAllListeners();
			// Listeners are cleared first so repeated loads do not stack handlers. The lambda
			// captures this call's unit and detailModel.
			presentButton.onClick.AddListener(async () =>
			{
				SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button, 1f);
				var model = SceneModel.FindModel<DearEventPresentModel>();
				await model.TransitionDearPresent(SceneModel, unit, () =>
				{
					detailModel.CloseDialog();
				});
			});
		}

		/// <summary>
		/// Sums three sources into one entity: the temple bonus for the unit from the owner's
		/// temple list, the friendship bonus and each equipped accessory's four stats.
		/// </summary>
		private async Task<UnitPlusValueEntity> GetGuestPlusValue(UnitEntity unit)
		{
			var plusValueGuest = new UnitPlusValueEntity();
			var templeList = await HeadQuarterService.Instance.GetTempleList(unit.PlayerId);
			templeList.First();
			var templeRankBonus = UnitService.Instance.GetUnitPlusValueFromTempleList(unit.UnitId.Value, templeList);
			plusValueGuest.Add(templeRankBonus);

			var friendShipPlus = UnitService.Instance.GetUnitPlusValueFromFriendship(unit.UnitId.Value,unit.Friendship);
			plusValueGuest.Add(friendShipPlus);

			foreach (var accessory in unit.Accessories)
			{
				plusValueGuest.Add(accessory.HitPoint, accessory.Attack, accessory.Defense, accessory.Activity);
			}

			return plusValueGuest;
		}

		public void SetVisible(bool visible)
		{
			this.gameObject.SetActive(visible);
		}

		/// <summary>
		/// Hides the present button and toggles every built accessory and weapon icon.
		/// </summary>
		public void SetEditable(bool editable)
		{
			presentButton.gameObject.SetActive(editable);
			foreach (var icon in accessoryList)
			{
				icon.SetInteractable(editable);
			}
			foreach (var icon in weaponList)
			{
				icon.SetInteractable(editable);
			}
		}

		public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// Click handlers are attached only for player units outside the dear-event, battle and
			// battle-map scenes; other icons stay without OnClick.
			var isSelectEquipment = isPlayerUnit && SceneModel.Loader.CurrentScene != SceneFlag.DearEvent && SceneModel.Loader.CurrentScene != SceneFlag.Battle && SceneModel.Loader.CurrentScene != SceneFlag.BattleMap;

			// 上部には５つのアクセサリアイコンを配置します
			for (var i = 0; i < AccessoryMaxSlot; i++)
			{
				var icon = AccessoryIcon.GetInstance(null, AccessoryIcon.UsingSituationType.UnitDetail, true);
				icon.isWeaponIcon = false;
				icon.transform.SetParent(accessoryRoot.transform, false);
				// Icons start hidden; setAccessoryList and setWeaponList decide visibility when a
				// unit loads.
				icon.gameObject.SetActive(false);

				accessoryList.Add(icon);

				if (isSelectEquipment)
				{
					icon.OnClick = OnClickEquipmentIcon;
				}
			}

			// 下部には武器アイコンを配置します
			for (var i = 0; i < WeaponMaxSlot; i++)
			{
				var icon = AccessoryIcon.GetInstance(null, AccessoryIcon.UsingSituationType.UnitDetail, true);
				icon.isWeaponIcon = true;
				icon.transform.SetParent(weaponRoot.transform, false);
				icon.gameObject.SetActive(false);

				weaponList.Add(icon);

				if (isSelectEquipment)
				{
					icon.OnClick = OnClickEquipmentIcon;
				}
			}

			RectTransform rect = slider.transform as RectTransform;
			// Resets the slider's offsets before any wide-screen adjustment.
			rect.offsetMin = new Vector2(1f, 0f);
			rect.offsetMax = new Vector2(0f, 1f);
			//16:9より広い場合のみ拡縮と座標移動
			if (ScreenUtil.ScreenIsWiderAspectThanDefault())
			{
				// Applies only when the screen is wider than the default aspect: the panel is
				// scaled, then shifted 14 units left.
				this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				ScreenUtil.SetPosition(this.gameObject, null, new Vector2(-14f, 0f));
			}
			return Task.CompletedTask;
		}

		public override void OnUndeploy()
		{
			foreach (var item in accessoryList)
			{
				item.Dispose();
			}
			accessoryList.Clear();
			// Clearing the unit means an equip callback that runs after undeploy has no unit to
			// read.
			_currentUnit = null;
		}

		async void OnClickEquipmentIcon(AccessoryIcon equipmentIcon)
		{
			if (!isPlayerUnit || DialogPanel != null)
			{
				return;
			}

			DialogPanel = await DialogComponentBase<AccessoryIconListDialog.ShowParameterType>.DeployAsDialog<AccessoryIconListDialog>(accessoryIconListDialogPrefab, this, null, null);
			DialogPanel.Show(new AccessoryIconListDialog.ShowParameterType()
			{
				BaseEquipment = equipmentIcon.Accessory,
				OnRefresh = async newAccessory =>
				{
					try {

						// The unit, old and new accessory ids and the current holder of the new
						// item are all read before any server call. Choosing nothing leaves
						// afterId and equippedUnitId null, which unequips.
						var playerUnitId = _currentUnit.PlayerUnitId.Value;
						var beforeId = equipmentIcon.Accessory == null ? (long?)null : equipmentIcon.Accessory.PlayerAccessoryId.Value;
						long? afterId = null;
						long? equippedUnitId = null;

						if (newAccessory != null)
						{
							afterId = newAccessory.PlayerAccessoryId.Value;
							equippedUnitId = newAccessory.PlayerUnitId;
						}

						// If the chosen item has no holder, or its holder is not in the local unit
						// model, equipping runs at once.
						if (equippedUnitId == null)
						{
							await Equip(playerUnitId, beforeId, afterId, equippedUnitId,equipmentIcon);
							DialogPanel.Hide();
							return;
						}

						var unit = ServerProvider.Model.Unit.GetUnit((long)equippedUnitId);
						if (unit == null)
						{
							await Equip(playerUnitId, beforeId, afterId, equippedUnitId,equipmentIcon);
							DialogPanel.Hide();
							return;
						}

						var itemName = "装飾品";
						if (equipmentIcon.isWeaponIcon)
						{
							itemName = "武器";
						}

						var playerUnitName = ServerProvider.Model.Unit.GetUnit(playerUnitId).UnitName;

						// When another known unit holds the item, Equip runs only after the player
						// accepts the confirmation naming both units.
						SceneModel.View.ShowConfirmDialog("確認", "「" + unit.UnitName + "」が" + "装備中の" + itemName + "です。" + "\n「" + playerUnitName + "」" + "に装備させますか？", async () =>
						{
							await Equip(playerUnitId, beforeId, afterId, equippedUnitId,equipmentIcon);
							DialogPanel.Hide();
						});

					}catch(Exception e)
					{
						// Errors raised inside the try, including from the direct Equip calls, go
						// to the shared ExceptionHandler.
						SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
					}
				},
				DialogType = AccessoryIconListDialog.DialogType.List,
				Unit = _currentUnit,
				Title = equipmentIcon.isWeaponIcon ? "武器選択" : "装飾品選択",
				isWeapon = equipmentIcon.isWeaponIcon
			});
		}

		/// <summary>
		/// Runs the server equip, reloads the unit's accessories, then redraws only the row that
		/// was clicked.
		/// </summary>
		private async Task Equip(long playerUnitId, long? beforeId, long? afterId, long? equippedUnitId, AccessoryIcon equipmentIcon)
		{
			await ServerProvider.Model.Accessory.EquipAccessory(playerUnitId, beforeId, afterId, equippedUnitId);
			var afterUnit = ServerProvider.Model.Unit.GetUnit(playerUnitId);
			afterUnit = ServerProvider.Model.Unit.ReloadAccessories(afterUnit);

			if (equipmentIcon.isWeaponIcon) {
				RefreshWeaponIcon (afterUnit);
			} else {
				RefreshAccessoryIcon (afterUnit);
			}

			// A voice plays only when something was equipped, choosing either of two voice types
			// with equal chance.
			if (afterId != null) {
				var type = RandomUtil.Bool (0.5f) ? VoiceType.EQUIPMENT : VoiceType.EQUIPMENT2;
				VoiceSetting.CreateInstance (afterUnit.UnitId.ToString(), type).PlayVoice ();
			}
			// Redraws the whole panel so stats include the new equipment, then tells the party
			// page, if one is present, about the change.
			await LoadUnitAsync(afterUnit);
			var partyPageModel = SceneModel.FindModel<PartyPageModel>();
			if (null != partyPageModel)
			{
				partyPageModel.InvokeUnitAccessoryChange(afterUnit);
			}
		}

		private void RefreshAccessoryIcon(UnitEntity unit)
		{
			if (unit == null)
				return;

			// Redraws with level 0 and owner true, unlike LoadUnitAsync, which derives both from
			// the unit.
			AccessoryIcon.setAccessoryList(accessoryList, unit, 0, true);
		}

		private void RefreshWeaponIcon (UnitEntity unit)
		{
			if (unit == null)
				return;
			
			AccessoryIcon.setWeaponList(weaponList,unit);
		}

	}
}

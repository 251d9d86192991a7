/*
 * Renders one friend row: name, level, total power, last login, an optional leader unit icon, and
 * the buttons that fit its tab. Refresh stores the entity and redraws the row through SetFriend.
 * It also wires the profile button to fetch the guest profile and two images, then deploy a
 * profile dialog. Panels attach their own handlers to the exposed buttons, and ShowBySortType
 * switches between the power and login fields to match the active sort.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Service;
using System;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using System.Text;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class FriendIcon : IconBase
	{
		[SerializeField] private Text friendName;
		[SerializeField] private Text friendLevel;
		[SerializeField] private GameObject totalPowerObj;
		[SerializeField] private Text totalPower;
		[SerializeField] private GameObject lastLoginObj;
		[SerializeField] private Text lastLogin;
		[SerializeField] private RectTransform unitIconArea;

		[SerializeField] private Button offerButton;
		[SerializeField] private Button cancelButton;
		[SerializeField] private Text cancelButtonText;
		[SerializeField] private Button appendOfferButton;
		[SerializeField] private Button appendCancelButton;
		[SerializeField] private Button profileButton;
		[SerializeField] private ProfilePageDialog profilePageDialogPrefab;

		private ProfilePageDialog _profilePageDialog;

		public Button AppendCancelButton => appendCancelButton;

		public Button OfferButton => offerButton;

		public Button CancelButton => cancelButton;

		public Button AppendOfferButton => appendOfferButton;

		public FriendEntity FriendEntity { get; private set; }

		public Action<FriendEntity> OnClick { get; set; }

		public void Refresh(FriendEntity friendEntity, FriendTabType tabType, IDeployerComponent deployer)
		{
			Initialize(friendEntity, tabType,deployer);
		}

		private void Initialize(FriendEntity friendEntity, FriendTabType tabType, IDeployerComponent deployer)
		{
			profileButton.OnClick(async _ =>
			{
				// The dialog is built only once per icon; after the first successful open, later
				// clicks do nothing here.
				if (_profilePageDialog == null)
				{
					var profileEntity = await ProfileService.Instance.GetGuestProfile(friendEntity.FriendId);
					// Profile, stand image and background are awaited one after another, because
					// both image loads need fields from the fetched profile.
					var sprite = await UnitStandImageSetting.CreateInstance(profileEntity.FavoriteUnitId, 1).Load();
					var backGroundSprite = await BackgroundImageSetting.CreateInstance(profileEntity.PlayerProfile.Theme.ResourcePath).Load();

					_profilePageDialog = await profilePageDialogPrefab.DeployAsDialog<ProfilePageDialog>(deployer);
					_profilePageDialog.Show(new ProfilePageDialog.ShowParameterType
                    {
						isOwnProfile = false, 
						favoriteUnitSprite = sprite, 
						backgroundSprite = backGroundSprite,
						FriendId = friendEntity.FriendId, 
						otherPlyerProfileEntity = profileEntity
					});
				}
			});
			// The click handler uses the captured friendEntity, not this property, so setting the
			// property after wiring does not affect it.
			FriendEntity = friendEntity;
			SetFriend(friendEntity, tabType);
		}


		public override void Dispose()
		{
			base.Dispose();
		}

		protected override void OnSelect()
		{
		}

		protected override void OnUnselect()
		{
		}

		public void SetFriend(FriendEntity friend, FriendTabType tabType)
		{
			friendName.text = friend.Name;
			friendLevel.text = $"Lv.{friend.Level}";

			totalPower.text = friend.TotalPow.ToString();
			lastLogin.text = GetLoginDescription(friend);

			bool useLeader = friend.LeaderUnitId.HasValue;

			// Without a leader unit id no unit icon is created, and the icon area is left as it
			// was.
			if (useLeader)
			{
				//キャラの取得
				var unit = UnitService.Instance.CreateEmptyUnitEntity(friend.LeaderUnitId.Value,1, friend.LeaderBurstLevel);
				unit.Owner = UnitConfig.UnitOwner.Friend;	//フレンドはFriend
				unit.PlayerUnitId.Value = friend.LeaderPlayerUnitId.Value;
				//リーダーキャラアイコン
				var unitIcon = UnitIcon.GetInstance(unit, unitIconArea, true, true);
				unitIcon.SetFriendId(friend.FriendId);
				unitIcon.LoadFaceImage();
				unitIcon.ShowLeaderIcon(useLeader);
			}

			// This switch only turns buttons on. No case hides a button, and tab values not listed
			// here activate nothing.
			switch (tabType)
			{
				case FriendTabType.Search:
					//申請ボタン
					offerButton.gameObject.SetActive(true);
					break;
				case FriendTabType.List:
					//解除ボタン
					cancelButton.gameObject.SetActive(true);

					cancelButtonText.text = "解除";
					break;
				case FriendTabType.Waiting:
					//承認ボタン
					appendOfferButton.gameObject.SetActive(true);
					//拒否ボタン
					appendCancelButton.gameObject.SetActive(true);
					break;
				case FriendTabType.Offering:
					//解除ボタン
					cancelButton.gameObject.SetActive(true);

					cancelButtonText.text = "取消";
					break;
			}
		}

		/// <summary>
		///     ログイン時間を「先ほど」、5分前、6時間前、1日前のように返す
		/// </summary>
		protected string GetLoginDescription(FriendEntity friend)
		{
			// Uses the largest non-zero whole unit of the elapsed time: 1 day 5 hours gives 1日前, 2
			// hours 40 minutes gives 2時間前, and 45 seconds gives 先ほど. A login time in the future
			// makes every part zero or negative, so it also gives 先ほど.
			TimeSpan span = DateTime.Now - friend.LoginTime;

			StringBuilder sb = new StringBuilder();

			if (span.Days > 0)
			{
				sb.Append($"{span.Days}日前");
			}
			else if (span.Hours > 0)
			{
				sb.Append($"{span.Hours}時間前");
			}
			else if (span.Minutes > 0)
			{
				sb.Append($"{span.Minutes}分前");
			}
			else
			{
				sb.Append("先ほど");
			}

			return sb.ToString();
		}

		/// <summary>
		/// フレンドページのソートに合わせて表示内容を切り替える 
		/// </summary>
		public void ShowBySortType(PlayerDataSortType sortType)
		{
			// Both last-login sorts show the login text; any other sort shows total power instead.
			bool showLogin = sortType == PlayerDataSortType.LastLoginAsc || sortType == PlayerDataSortType.LastLoginDesc;
				
			totalPowerObj.SetActive(!showLogin);
			lastLoginObj.SetActive(showLogin);
		}
	}
}

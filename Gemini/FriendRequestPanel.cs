/*
 * Fills the friend request panel from a guest squad and wires its buttons. Initialize must run
 * after the panel is deployed; the owning dialog calls it from OnDialogShow. It shows the leader
 * unit icon, the guest's level and name, and opens the guest's squad on a long press of the icon.
 * OK sends a friend request, then ends quest processing with false and hides the dialog. Close
 * does the same without sending a request. The profile button loads the guest profile and its
 * images before opening the profile page.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;

namespace Gemini
{
    /// <summary>
    /// フレンド申請確認パネル
    /// </summary>
    internal class FriendRequestPanel : DialogPanelBase<FriendRequestDialog, FriendRequestDialog.ShowParameterType>
    {
        [SerializeField] private Text plyaerLevelText;
        [SerializeField] private Text plyaerNameText;
        [SerializeField] private Button profileButton;
        [SerializeField] private RectTransform unitIconArea;
        [SerializeField] private Button okButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private ProfilePageDialog profilePageDialogPrefab;
        
        private ProfilePageDialog _profilePageDialog;

        [SerializeField] private FriendSquadDialog frindSquadDialogPrefab;

        private FriendSquadDialog _frindSquadDialog;

        public override bool UseDialogFrame
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// ここがスタート
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // パネルの共通ヘッダー部設定
            this.Title = "フレンド申請";
            // Only the header is set here; all guest content is filled in later by Initialize.
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// ダイアログから呼ばれるイベント用メソッド
        /// </summary>
        /// <param name="param"></param>
        public void Initialize(FriendRequestDialog.ShowParameterType param)
        {
            GuestSquadEntity guestInfo = param.guest;
            //UnitIcon格納
            var iconArea = UnitService.Instance.CreateEmptyUnitEntity(guestInfo.LeaderUnitId);
            var icon = UnitIcon.GetInstance(iconArea, unitIconArea);
            // The level is appended with +=, so it follows whatever text the label already holds,
            // and a second Initialize on the same panel appends it again.
            this.plyaerLevelText.text += guestInfo.GuestLevel.ToString();
            this.plyaerNameText.text = guestInfo.GuestName;
            icon.IsLongClickable = false;
            // A long press on the icon opens the guest's squad dialog.
            icon.IconButton.OnLongClick(async _ =>
            {
                await this.DisplayGuestSquadDialog(guestInfo);
            });

            this.okButton.OnClick(async _ =>
            {
                // The request is awaited first, so the callback and Hide run only after it
                // completes; if Request throws, neither runs.
                await FriendService.Instance.Request(guestInfo.FriendId);
                param.EndQuestProcessing?.Invoke(false);
                this._parentDialog.Hide();
            });

            this.closeButton.OnClick(_ =>
            {
                param.EndQuestProcessing?.Invoke(false);
                this._parentDialog.Hide();
            });

            this.profileButton.OnClick(async _ =>
            {
                // The profile page is deployed and shown only on the first click; once the
                // reference is set, later clicks do nothing.
                if (this._profilePageDialog == null)
                {
                    IFriendProfile profileInfo = await GeServerAgent.Model.Service.ProfileService.Instance.GetGuestProfile(guestInfo.FriendId);
                    
                    // The favorite unit stand image and the theme background are loaded before the
                    // dialog is deployed, so it receives finished sprites.
                    var iconImage     = await UnitStandImageSetting.CreateInstance(profileInfo.FavoriteUnitId).Load();
                    var backGroundImage = await BackgroundImageSetting.CreateInstance(profileInfo.PlayerProfile.Theme.ResourcePath).Load();
                    
                    this._profilePageDialog = await DialogComponentBase<ProfilePageDialog.ShowParameterType>.DeployAsDialog(this.profilePageDialogPrefab, this);
                    this._profilePageDialog.Show(new ProfilePageDialog.ShowParameterType()
                    {
                        isOwnProfile = false,
                        otherPlyerProfileEntity = profileInfo, 
                        favoriteUnitSprite = iconImage,
                        backgroundSprite = backGroundImage,
                        FriendId = guestInfo.FriendId
                    });
                }
            });
        }

        /// <summary>
        /// フレンドエンティティのダイアログ呼ぶ
        /// </summary>
        /// <param name="entity"></param>
        private async Task DisplayGuestSquadDialog(GuestSquadEntity entity)
        {
            // Each long press deploys a new squad dialog and overwrites this reference instead of
            // reusing the previous one.
            this._frindSquadDialog = await DialogComponentBase<FriendSquadDialog.DialogArgs>.DeployAsDialog(this.frindSquadDialogPrefab, this);
            this._frindSquadDialog.Show(new FriendSquadDialog.DialogArgs()
            {
                guest = entity,
            });
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}

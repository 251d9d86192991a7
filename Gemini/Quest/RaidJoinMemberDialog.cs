/*
 * Shows a raid's participant list in one reused dialog: ShowDialog deploys the dialog once through
 * the prefab cache, OnDialogDeploy builds its panel, and OnDialogShow turns each
 * RaidJoinMemberEntity into a member icon and passes all the icons to the panel's grid in one
 * batch. Each icon holds a unit portrait, the player's damage and level, and buttons wired to
 * async handlers that open a profile page or send a friend request. The player's own entry is
 * found by comparing its PlayerId with the signed-in player's id. For that entry the request
 * button and user icon are hidden, and the profile page is built from the player's own data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class RaidJoinMemberDialog : DialogComponentBase<RaidJoinMemberDialog.DialogArgs>
    {
        /// <summary>
        /// Bundles the member entries to render with the SceneModel whose View shows the
        /// friend-request result dialogs.
        /// </summary>
        public class DialogArgs
        {
            public List<RaidJoinMemberEntity> JoinList { get; }
            public SceneModel Model { get; }

            public DialogArgs(List<RaidJoinMemberEntity> joinList, SceneModel model)
            {
                JoinList = joinList;
                Model = model;
            }
        }
        
        [SerializeField]
        private RaidJoinMemberDialogPanel raidJoinMemberDialogPanelPrefab;
        private RaidJoinMemberDialogPanel _raidJoinMemberDialogPanel;

        

        /// <summary>
        /// Shared by all callers: ShowDialog deploys it on the first call only and reuses it
        /// afterwards.
        /// </summary>
        private static RaidJoinMemberDialog _dialogInstance;
        /// <summary>
        /// Turns the dimmer on before FadeIn so the background is covered when the dialog appears,
        /// then passes the args on to FadeIn.
        /// </summary>
        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            if (_dialogInstance == null)
            {
                _dialogInstance = await QuestComponentPrefabCache.Instance.DeployRaidJoinMemberDialog(deployer);
            }

            _dialogInstance.Dimmer.Enabled = true;
            _dialogInstance.FadeIn(args);
        }


        /// <summary>
        /// The null check keeps the panel from being deployed twice for the same dialog.
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            if (_raidJoinMemberDialogPanel == null)
            {
                _raidJoinMemberDialogPanel =
                    await raidJoinMemberDialogPanelPrefab.Deploy<RaidJoinMemberDialogPanel>(
                        raidJoinMemberDialogPanelPrefab, this, new LayoutOption());
                _raidJoinMemberDialogPanel.transform.TryResizeForWiderScreen();
            }
        }

        /// <summary>
        /// Dropping the reference makes the next OnDialogDeploy create a fresh panel.
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            _raidJoinMemberDialogPanel = null;
        }

        protected override void OnDialogShow(DialogArgs param)
        {
            // The icons are collected first so the panel gets them all in one AddIcon call, which
            // clears its grid before adding.
            List<QuestIconBase> _icon = new List<QuestIconBase>();
            var iconPrefab = QuestComponentPrefabCache.Instance.JoinMemberIcon;

            foreach (var joinPlayer in param.JoinList)
            {
                var ownPlayerId = GeServerAgent.ServerProvider.Model.Player.GetId();
                var isOwnPlayer = joinPlayer.PlayerId == ownPlayerId;
                var icon = Instantiate(iconPrefab);
                icon.Id = joinPlayer.FriendId;
                icon.PlayerName = joinPlayer.Name ?? "";
                icon.Damage = joinPlayer.Damage.ToString();
                icon.DiscoverIcon.gameObject.SetActive(joinPlayer.IsOwn);
                // For the own player this is 0, and the profile page receives 0 as FriendId; other
                // players keep their FriendId.
                var friendId = isOwnPlayer ? 0 : joinPlayer.FriendId;
                var unit = UnitService.Instance.CreateEmptyUnitEntity(joinPlayer.UnitId);
                unit.PlayerUnitId.Value = joinPlayer.PlayerUnitId;
                if (isOwnPlayer)
                {
                    unit.Owner = UnitConfig.UnitOwner.Own;
                }
                
                var iconUnit = UnitIcon.GetInstance(unit, true, true);
                icon.UnitIcon = iconUnit;
                (iconUnit.transform as RectTransform).localScale = new Vector3(.7f, .7f, 1);
                // A friend request is offered only for other players whose entry is marked as
                // requestable.
                icon.RequestButton.gameObject.SetActive(joinPlayer.IsFriendRequestable && !isOwnPlayer);
                icon.SwitchFriendState(joinPlayer.IsFriend);
                icon.UserIcon.SetActive(!isOwnPlayer);
                
                // Appends the level to the label text the new instance copied from the prefab;
                // because each entry gets a fresh instance, the text does not grow across shows.
                icon.PlayerLevel.text = icon.PlayerLevel.text + joinPlayer.PlayerLevel;
                icon.ProfileButton.OnClick(async _ =>
                {
                    // The page dialog is cached on the icon, so only the first click loads sprites
                    // and deploys it; later clicks do nothing while the field is set.
                    if (icon.profilePageDialog == null)
                    {
                        // Only one of the two profile fetches runs, chosen by isOwnPlayer, and the
                        // other variable stays null.
                        var profileEntity = isOwnPlayer ? null : await ProfileService.Instance.GetGuestProfile(friendId);
                        var ownProfileInfo = isOwnPlayer ? await ProfileService.Instance.GetMyProfileInfo() : null;
                        UnitEntity favoriteUnit = null;
                        Sprite standUnitSprite;
                        Sprite backGroundSprite;
                        // A guest profile supplies the favorite unit id (variation 0) and the
                        // theme; without one, the player's own favorite unit with its variation
                        // and the own theme are used.
                        if (profileEntity != null)
                        {
                            standUnitSprite = await UnitStandImageSetting
                                .CreateInstance(profileEntity.FavoriteUnitId, 0).Load();
                            backGroundSprite = await BackgroundImageSetting
                                .CreateInstance(profileEntity.PlayerProfile.Theme.ResourcePath).Load();
                        }
                        else
                        {
                            favoriteUnit = UnitService.Instance.GetFavoriteUnit();
                            standUnitSprite =
                                await UnitStandImageSetting
                                    .CreateInstance(favoriteUnit.UnitId, favoriteUnit.VariationNumber).Load();
                            backGroundSprite = await BackgroundImageSetting
                                .CreateInstance(ownProfileInfo.Theme.ResourcePath).Load();
                        }

                        var dialog = await ProfilePageDialog
                            .DeployAsDialog<ProfilePageDialog>(icon.ProfilePageDialogPrefab, Deployer);
                        icon.profilePageDialog = dialog;
                        // Both profile fields are passed, and the one that was not fetched is
                        // null.
                        icon.profilePageDialog.Show(
                            new ProfilePageDialog.ShowParameterType()
                            {
                                isOwnProfile = isOwnPlayer,
                                favoriteUnitSprite = standUnitSprite,
                                backgroundSprite = backGroundSprite,
                                playerProfileEntity = ownProfileInfo,
                                unitEntity = favoriteUnit,
                                otherPlyerProfileEntity = profileEntity,
                                FriendId = isOwnPlayer ? 0 : friendId
                            });
                    }
                });
                


                icon.RequestButton.OnClick(async _ =>
                {
                    try
                    {
                        // A null or empty returned message counts as success; any other text is
                        // shown to the user as the failure reason.
                        var message = await FriendService.Instance.Request(joinPlayer.FriendId);
                        if (string.IsNullOrEmpty(message))
                        {
                            param.Model.View.ShowMessageDialog(
                                "確認",
                                $"{icon.PlayerName}さんにフレンド申請しました！");
                        }
                        else
                        {
                            param.Model.View.ShowMessageDialog(
                                "失敗",
                                $"{icon.PlayerName}さんへのフレンド申請が失敗しました。\n{message}");
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions from the request go to the shared handler instead of escaping
                        // the async click callback.
                        ExceptionHandler.Instance.Handle(e);
                    }
                });

                _icon.Add(icon);
            }

            _raidJoinMemberDialogPanel.AddIcon(_icon);
        }
        

        protected override void OnDialogHide()
        {
        }
    }
}

/*
 * Builds the home menu's dialog content: on each deploy it sets the title, shows the notice button
 * only for test clients, and calls Bind, which wires the buttons only the first time. Most buttons
 * load a scene through the scene model's loader and then hide the parent dialog, and nearly all of
 * them are gated on the world background having changed. The quest button instead pushes a value
 * onto the home model's quest-page stream. The notice, serial code and profile buttons open
 * further dialogs parented to this panel, with the serial code and profile dialogs held in fields
 * so that repeated taps skip creating them. A friend-notice stream from the home model toggles the
 * office notice icon.
 */
using System;
using System.Threading.Tasks;
using TORVATRA.Unity;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Menu content panel for HomeMenuDialog; the buttons close, hide or fade out that parent
    /// dialog through _parentDialog.
    /// </summary>
    public class HomeMenuDialogPanel : DialogPanelBase<HomeMenuDialog, HomeMenuDialog.ShowParameter>
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private Button questButton;
        [SerializeField] private Button townButton;
        [SerializeField] private Button unitButton;
        [SerializeField] private Button gachaButton;
        [SerializeField] private Button shopButton;
        [SerializeField] private Button officeButton;
        /// <summary>
        /// Shown or hidden only by the friend-notice subscription made in Bind.
        /// </summary>
        [SerializeField] private Image officeNoticeIcon;
        [SerializeField] private Button presentButton;
        [SerializeField] private Button noticeButton;
        [SerializeField] private Button serialCodeButton;
        [SerializeField] private Button expeditionButton;
        [SerializeField] private Button fishingButton;
        [SerializeField] private Button cookingButton;
        [SerializeField] private Button craftButton;
        [SerializeField] private Button missionButton;
        [SerializeField] private Button profileButton;

        [SerializeField] private RectTransform iconsArea1;
        [SerializeField] private RectTransform iconsArea2;

        [SerializeField] private EventPageDialog eventOverViewDialogPrefab;
        private EventPageDialog _eventOverViewDialog;

        [SerializeField] private ProfilePageDialog profilePageDialogPrefab;
        /// <summary>
        /// Holds the profile dialog once it is built; ShowProfileDialogAsync builds it only while
        /// this is null.
        /// </summary>
        private ProfilePageDialog _profilePageDialog;

        public override bool UseDialogFrame => true;

        public Action OnClose { get; set; }

        /// <summary>
        /// Set on the first Bind and never cleared, so every later deploy skips the whole wiring
        /// step.
        /// </summary>
        private bool _isBinded;

        [SerializeField] private SerialCodeInputDialogPanel serialCodeInputDialogPrefab;
        /// <summary>
        /// Non-null while a serial code panel exists; the OnClose callback attached in
        /// ShowSerialCodeInputDialogAsync sets it back to null.
        /// </summary>
        private SerialCodeInputDialogPanel _serialCodeInputDialogPanel;
        
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var home = this.SceneModel.FindModel<HomeModel>();

            // The title is assigned on every deploy, unlike the button wiring, which happens only
            // once.
            this.Title = "メニュー";
            
            // The notice page button is visible only in test-client builds.
            var isTestMode = EnvironmentConfig.CurrentClientType == ClientType.Test;
            noticeButton.gameObject.SetActive(isTestMode);
            
            // Runs on every deploy, but the guard inside Bind limits the subscriptions to the
            // first call.
            Bind();
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is undone here, so the click handlers and the friend-notice subscription from
        /// Bind stay in place for the next deploy.
        /// </summary>
        protected override void OnPanelUndeploy()
        {
        }
        
        private void Bind()
        {
            // Guards against subscribing the click handlers and notice stream twice when the panel
            // is deployed again.
            if ( _isBinded ) { return; }
            _isBinded = true;
            
            var home = this.SceneModel.FindModel<HomeModel>();
            
            // Closing uses the parent's fade-out, while the navigation buttons call Hide directly.
            closeButton.OnClick(_ => _parentDialog.FadeOut());
            questButton.OnClick(_ =>
            {
                // Scene-changing buttons act only once the world background has changed; before
                // that, taps are ignored.
                if (this.SceneModel.World.isChangedBackground)
                {
                    // No scene is loaded from here; the Story value goes to whatever listens on
                    // the home model's stream, and the dialog hides at once without awaiting
                    // anything.
                    home.TransitionQuestPage.OnNext(QuestType.Story);
                    _parentDialog.Hide();
                }
            });
            townButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    // The dialog is hidden only after the scene load finishes.
                    await this.SceneModel.Loader.Load(SceneFlag.HeadQuarter);
                    _parentDialog.Hide();
                }
            });
            unitButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    // Party edit uses the longer Load overload, which is given the scene model, a
                    // view layer name and a flag, unlike the single-flag calls used by the other
                    // buttons.
                    await this.SceneModel.Loader.Load(this.SceneModel, SceneFlag.PartyEdit, ViewLayerFlagName.PartyEditMain, true);
                    _parentDialog.Hide();
                }
            });
            gachaButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Gacha);
                    _parentDialog.Hide();
                }
            });
            shopButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Shop);
                    _parentDialog.Hide();
                }
            });
            officeButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.DearEvent);
                    _parentDialog.Hide();
                }
            });
            presentButton.OnClick(async button =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Present);
                    _parentDialog.Hide();
                }
            });
            noticeButton.OnClick(async _ => 
            {
                // Drawer touches are blocked while the web view is open and restored when it
                // closes; the subscription is tied to the web view's lifetime.
                NavigationDrawer.SetTouchEnabled(false);
                // The timestamp query makes every open request a distinct URL, for example
                // v=20240101120000.
                var noticeButtonUrl = $"{RestApiConfig.Instance.BaseEndpoint}/sub_html/index_sp.html?v={DateTime.Now:yyyyMMddHHmmss}";
                // The web view is created through the shared dialog prefab cache with this panel
                // as its parent.
                var inGameWebViewDialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployInGameWebViewDialog(this, null);
                inGameWebViewDialog.OnDialogClose.Subscribe(unit => 
                {
                    NavigationDrawer.SetTouchEnabled(true);
                }).AddTo(inGameWebViewDialog);
                // Show is called only after the close subscription exists, so closing the page
                // always re-enables drawer touches.
                inGameWebViewDialog.Show(noticeButtonUrl);
            });
            expeditionButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Expedition);
                    _parentDialog.Hide();
                }
            });
            fishingButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Fishing);
                    _parentDialog.Hide();
                }
            });
            cookingButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Cook);
                    _parentDialog.Hide();
                }
            });
            craftButton.OnClick(async _ =>
            {
                if (this.SceneModel.World.isChangedBackground)
                {
                    await this.SceneModel.Loader.Load(SceneFlag.Craft);
                    _parentDialog.Hide();
                }
            });
            missionButton.OnClick(async _ =>
            {
                // Unlike the other scene buttons, missions open without the background check.
                await this.SceneModel.Loader.Load(SceneFlag.Mission);
                _parentDialog.Hide();
            });
            serialCodeButton.OnClick(async _ => 
            {
                await ShowSerialCodeInputDialogAsync(this.SceneModel);
            });
            profileButton.OnClick(async _ =>
            {
                await ShowProfileDialogAsync();
            });

            // Six button images come from the menu atlas by sprite name. Because Bind runs once,
            // they are set only on the first deploy, and the other buttons keep their own images.
            UnityEngine.U2D.SpriteAtlas atlas = SpriteAtlasCache.Instance.MenuAtlas;
            questButton.image.sprite  = atlas.GetSprite("menu_quest");
            townButton.image.sprite   = atlas.GetSprite("menu_town");
            unitButton.image.sprite   = atlas.GetSprite("menu_unit");
            gachaButton.image.sprite  = atlas.GetSprite("menu_gacha");
            shopButton.image.sprite   = atlas.GetSprite("menu_shop");
            officeButton.image.sprite = atlas.GetSprite("menu_office");
            
            //お知らせ関係
            home.OnFriendNotice.Subscribe(b =>
            {
                officeNoticeIcon.gameObject.SetActive(b);
            }).AddTo(Disposables);
        }

        private async Task ShowSerialCodeInputDialogAsync(SceneModel model)
        {
            // Only one serial code panel at a time; closing destroys it and clears the field so
            // the next tap creates a new one.
            if (_serialCodeInputDialogPanel == null)
            {
                // The panel is deployed from its prefab to fill the area under this panel's
                // transform, and the close callback is attached only after the deploy completes.
                _serialCodeInputDialogPanel = await serialCodeInputDialogPrefab.Deploy<SerialCodeInputDialogPanel>(serialCodeInputDialogPrefab, this, new LayoutOption{Fill = true}, GetTransform());
                _serialCodeInputDialogPanel.OnClose = () =>
                {
                    // Deactivating the panel first hides it right away, because Unity's Destroy
                    // takes effect at the end of the frame.
                    _serialCodeInputDialogPanel.gameObject.SetActive(false);
                    Destroy(_serialCodeInputDialogPanel.gameObject);
                    _serialCodeInputDialogPanel = null;
                };
            }
        }
        async Task ShowProfileDialogAsync()
        {
            // The profile dialog is built once, after both sprites have loaded; later taps do
            // nothing while it is still referenced.
            if (_profilePageDialog == null)
            {
                // The profile is fetched asynchronously, while the favorite unit is read
                // synchronously from the unit service.
                var profileInfo = await ProfileService.Instance.GetMyProfileInfo();
                var favoriteUnitInfo = UnitService.Instance.GetFavoriteUnit();

                // The stand image is keyed by the favorite unit's id, cast to long, and its
                // variation number.
                var sprite = await UnitStandImageSetting.CreateInstance((long)favoriteUnitInfo.UnitId, favoriteUnitInfo.VariationNumber).Load(true);

                // The background sprite is loaded from the resource path of the profile's theme.
                var backGroundSprite = await BackgroundImageSetting.CreateInstance(profileInfo.Theme.ResourcePath).Load(true);

                // The dialog is deployed only after both sprites have finished loading, so Show
                // receives complete parameters.
                _profilePageDialog = await DialogComponentBase<ProfilePageDialog.ShowParameterType>.DeployAsDialog<ProfilePageDialog>(profilePageDialogPrefab, this, null, null);

                // The dialog shows the player's own profile, with the fetched entity, both sprites
                // and the favorite unit passed in one parameter object.
                _profilePageDialog.Show(new ProfilePageDialog.ShowParameterType
                {
                    isOwnProfile = true,
                    playerProfileEntity = profileInfo,
                    favoriteUnitSprite = sprite,
                    backgroundSprite = backGroundSprite,
                    unitEntity = favoriteUnitInfo
                });
            }
        }

        private Subject<Unit> loadBanner = new Subject<Unit>();
    }
}

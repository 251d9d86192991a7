/*
 * Wires the home screen's buttons, badges, character stand image and slide-out menus to a
 * HomeModel and to the scene's loader, view and services. Bind runs once for a scene model. It
 * records show and hide positions for four menu panels, subscribes to model streams (status,
 * state, resources, stand image, tutorial calls) and attaches click handlers that open dialogs or
 * load scenes. Most subscriptions go into Disposables. The shortcut button handlers live in a
 * separate list that SetShortCutsInfo rebuilds whenever the custom menu changes. Dialog fields
 * cache the deployed instance, so a repeat request deploys no second copy while one is held or
 * still loading.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TORVATRA.Unity;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini;
using Gemini.Office;
using Gemini.Raid;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.UI.Anim;
using UniRx;
using UniRx.Triggers;
using static Gemini.UI.Anim.UIAnimationExtensions;

namespace Gemini {
    /// <summary>
    /// Bind dereferences every serialized reference without a null check, so each one must be
    /// assigned in the scene.
    /// </summary>
    public class HomeButtonBinder : DeployerBinder {
        [SerializeField] private Button eventButton;
        [SerializeField] private Button presentButton;
        [SerializeField] private GameObject presentsCountRoot;
        [SerializeField] private Button expenditionButton = null;
        [SerializeField] private GameObject possibleExpeditionInfo = null;
        [SerializeField] private GameObject completeExpeditionInfo = null;
        /// <summary>
        /// Bind hands this slide callbacks for opening the panel mission dialog and the vote event
        /// panel. RefreshSpecialFrameButton reloads it.
        /// </summary>
        [SerializeField] private HomeSpecialFrameSlide specialFlameSlide;
        [SerializeField] private Button menuCustomizeButton = null;
        [SerializeField] private HomeBanner banner;
        /// <summary>
        /// Left clicks here, like left clicks on standImage, call HomeModel.TouchCharacter.
        /// </summary>
        [SerializeField] private EmptyGraphic emoteTouchPanel = null;
        [SerializeField] private Button missionButton;
        [SerializeField] private GameObject missionCountRoot;
        [SerializeField] private Button noticeButton = null;
        [SerializeField] private Button eventPortalButton = null;
        [SerializeField] private Image standImage = null;
        /// <summary>
        /// Its world position is copied to the model's touch area parent whenever a stand image
        /// loads, so the touch regions line up with the character.
        /// </summary>
        [SerializeField] private Transform standImageCenter = null;
        [SerializeField] private Button favouriteButton = null;
        [SerializeField] private FavouriteDialog favouritePrefab;
        /// <summary>
        /// Holds the deployed favourite dialog; while it is non-null, ShowPanelFavourite deploys no
        /// other.
        /// </summary>
        private FavouriteDialog _favouriteDialog;
        [SerializeField] private Button jukeboxButton = null;
        [SerializeField] private JukeboxDialog jukeboxDialogPrefab;
        private JukeboxDialog jukeboxDialog;
        [SerializeField] private Button scenarioTestButton;
        [SerializeField] private PanelMissionDialog _panelMissionDialogPrefab;
        /// <summary>
        /// Holds the open panel mission dialog, or null. ClosePanelMissionDialog resets it to null,
        /// so the next request deploys a fresh one.
        /// </summary>
        private PanelMissionDialog _panelMissionDialogChache;
        /// <summary>
        /// True only while a deploy is being awaited. This stops a second request from starting a
        /// parallel deploy before the cache is set.
        /// </summary>
        private bool _panelMissionDialogDeploying;
        /// <summary>
        /// Handed to HomeModel.InitTouchTemplate during Bind.
        /// </summary>
        [SerializeField] private Image TouchAreaTemplate = null;

        [SerializeField] private HomeMenuCustomizeDialogPanel customizePanelPrefab = null;

        [SerializeField] private HomeMenuAprilDialogPanel aprilPanelPrefab = null;
        private HomeModel _homeModel;

        /// <summary>
        /// Bounds of the friSis window, compared against server time in OnEnterMyLayer. The friSis
        /// button and the april event button share this window.
        /// </summary>
        private readonly DateTime friSisStartTime = DateTime.Parse("2021/04/01 00:00:00");
        private readonly DateTime friSisEndTime = DateTime.Parse("2021/04/07 12:00:00");
        [SerializeField] private GameObject friSisButton = null;

        #region ホーム画面のリアルタイム更新部分 ※Entity取りに行くのとアニメーション
        [SerializeField] private GameObject rightMenu = null;
        /// <summary>
        /// Show positions are the anchored positions read in Bind. Hide positions are offset from
        /// them by twice the panel's width or height.
        /// </summary>
        private Vector2 rightMenuShowPos;
        private Vector2 rightMenuHidePos;
        [SerializeField] private GameObject lowerRightMenu = null;
        private Vector2 lowerRightMenuShowPos;
        private Vector2 lowerRightMenuHidePos;
        [SerializeField] private GameObject highRightMenu = null;
        private Vector2 highRightMenuShowPos;
        private Vector2 highRightMenuHidePos;
        [SerializeField] private GameObject shortcutsMenu = null;
        private Vector2 shortcutMenuShowPos;
        private Vector2 shortcutMenuHidePos;
        [SerializeField] private Button juckeBoxButton = null;
        [SerializeField] private Button homeUIHiddenButton = null;
        [SerializeField] private Graphic touchArea = null;
        /// <summary>
        /// Paired by index with the values of HomeService's custom menu in SetShortCutsInfo.
        /// </summary>
        [SerializeField] private List<Button> shortcutsButtons = new List<Button>();

        #endregion

        /// <summary>
        /// Handles of the running hide and show tweens. Each is disposed before a new tween of the
        /// same kind starts, so repeated taps don't stack animations.
        /// </summary>
        private IDisposable moveHidenUI;
        private IDisposable moveDisplayUI;
        /// <summary>
        /// Click subscriptions of the shortcut buttons. They are kept out of Disposables so
        /// SetShortCutsInfo can drop them and bind new ones after a menu change.
        /// </summary>
        private List<IDisposable> shortcutsUpdate = new List<IDisposable>();
        private List<int> shortCutValues = new List<int>();

        [SerializeField] private Button panelMissionButton;

        [SerializeField]
        private Button aprilEventButton;

        /// <summary>
        /// Public so the tutorial's reflection call in Bind can reach it. The action receives the
        /// panel mission button. If obj is not an Action&lt;Button&gt;, the as cast yields null and
        /// nothing happens.
        /// </summary>
        public void SendHomePanelMissionButtonToScenario(object obj) {
            (obj as Action<Button>)?.Invoke(panelMissionButton);
        }

        /// <summary>
        /// Sets SceneModel and _homeModel first; every handler attached below relies on both.
        /// </summary>
        public override void Bind(SceneModel model) {
            SceneModel = model;
            var home = model.FindModel<HomeModel>();
            _homeModel = home;

            //右メニューなどのアニメーション用位置情報
            var righMenuRect = rightMenu.GetComponent<RectTransform>();
            var highRightMenuRect = highRightMenu.GetComponent<RectTransform>();
            var lowerRightMenuRect = lowerRightMenu.GetComponent<RectTransform>();
            var shortcutMenuRect = shortcutsMenu.GetComponent<RectTransform>();

            //2:1より横長の画面ならショートカットメニューを縮小して位置を下げる
            if (ScreenUtil.ScreenIsWiderAspectThan(2, 1)) {
                shortcutMenuRect.localScale = new Vector2(0.9f, 0.9f);
                shortcutMenuRect.anchoredPosition = new Vector2(shortcutMenuRect.anchoredPosition.x, -50);
            }

            //右メニューなどのアニメーション用位置情報
            rightMenuShowPos = new Vector2(righMenuRect.anchoredPosition.x, righMenuRect.anchoredPosition.y);
            // Example: a right menu 200 units wide at x = -120 hides at x = 280, pushed right by
            // two widths. The high menu moves up by two heights, the lower menu right by two
            // widths and the shortcut menu left by two widths.
            rightMenuHidePos = new Vector2(rightMenuShowPos.x + righMenuRect.rect.width * 2,
                rightMenuShowPos.y);

            highRightMenuShowPos = new Vector2(highRightMenuRect.anchoredPosition.x,
                highRightMenuRect.anchoredPosition.y);
            highRightMenuHidePos = new Vector2(highRightMenuShowPos.x,
                highRightMenuShowPos.y + highRightMenuRect.rect.height * 2);

            lowerRightMenuShowPos = new Vector2(lowerRightMenuRect.anchoredPosition.x,
                lowerRightMenuRect.anchoredPosition.y);
            lowerRightMenuHidePos = new Vector2(lowerRightMenuShowPos.x + lowerRightMenuRect.rect.width * 2,
                                          lowerRightMenuShowPos.y);

            shortcutMenuShowPos = new Vector2(shortcutMenuRect.anchoredPosition.x, shortcutMenuRect.anchoredPosition.y);
            shortcutMenuHidePos = new Vector2(shortcutMenuShowPos.x - shortcutMenuRect.rect.width * 2,
                                           shortcutMenuShowPos.y);

            // Stays hidden unless a gacha event exists and its icon finishes loading.
            eventPortalButton.gameObject.SetActive(false);

            var eventEntity = EventService.Instance.GetEvent(GeServerAgent.Model.Entity.Define.EventType.Gacha);
            if (eventEntity != null) {
                var id = eventEntity.Id;
                var startAt = eventEntity.StartAt.ToString("yyyyMMdd");
                // The icon file is named by the event id plus .png, and the event start date,
                // formatted yyyyMMdd, is passed as the second argument.
                var path = HomeEventIconImageSetting.CreateInstance($"{id}.png", startAt);

                // A zero-second timer moves the load out of Bind. The button is shown only after
                // LoadTo completes.
                Observable.Timer(TimeSpan.FromSeconds(0)).Subscribe(async _ => {
                    await path.LoadTo(eventPortalButton.image, true);
                    eventPortalButton.gameObject.SetActive(true);
                });
            }

            presentButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("present");
            missionButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("mission");
            expenditionButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("expedition_button");
            eventButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("eventlist_button");

            // Special frames reload on every refresh signal, except during the tutorial, which
            // RefreshSpecialFrameButton checks.
            home.OnRefreshSpecialFrame.Subscribe(async _unit => {
                await RefreshSpecialFrameButton(home);
            }).AddTo(Disposables);

            // Builds the shortcut buttons now. ShowMenuCustomize calls this again after the user
            // confirms a new layout.
            SetShortCutsInfo(model);

            GeLogger.Debug("WEBGLで出るかテスト");
            // The timestamp query is computed once here, so every click during this binding opens
            // the same URL.
            var noticeButtonUrl = $"{RestApiConfig.Instance.BaseEndpoint}/sub_html/index_sp.html?v={DateTime.Now.ToString("yyyyMMddHHmmss")}";
            noticeButton.gameObject.SetActive(true);
            noticeButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("osirase");

            // Touches on the navigation drawer are disabled while the web view is open. The
            // dialog's close event re-enables them, and that subscription is tied to the dialog's
            // lifetime.
            noticeButton.OnClick(async button => {
                NavigationDrawer.SetTouchEnabled(false);
                var inGameWebViewDialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployInGameWebViewDialog(this);
                inGameWebViewDialog.OnDialogClose.Subscribe(unit => {
                    NavigationDrawer.SetTouchEnabled(true);
                }).AddTo(inGameWebViewDialog);
                inGameWebViewDialog.Show(noticeButtonUrl);
            });

            scenarioTestButton.gameObject.SetActive(false);

            // Any layer flag change closes an open panel mission dialog. The filter keeps
            // ClosePanelMissionDialog from running when no dialog is cached.
            model.View.OnLayerFlag.Where(_ => _panelMissionDialogChache != null).Subscribe(_ => {
                ClosePanelMissionDialog();
            }).AddTo(Disposables);

            // Leaving the home main layer hides the present badge and the stand image.
            model.View.OnLayerLeaveFrom(ViewLayerFlagName.HomeMain).Subscribe(layer => {
                OnLeaveMyLayer();
            }).AddTo(Disposables);

            missionButton.OnClick(async button => {
                await model.Loader.Load(SceneFlag.Mission);
            });

            // The tutorial may ban this button; pressing a banned button does nothing.
            specialFlameSlide.showPanelMissionDialog = async panelMissionButton => {
                if (home.TutorialModel.IsBanButton(panelMissionButton)) {
                    return;
                }

                await ShowPanelMissionDialog();
            };

            // Other code can open the panel mission dialog by requesting a dialog named
            // PanelMissionDialog. The same deploy guard applies.
            model.View.OnShowDialog.Where(x => x.name == "PanelMissionDialog").Subscribe(async _ => {
                await ShowPanelMissionDialog();
            }).AddTo(Disposables);

            // Does nothing when no vote event is current.
            specialFlameSlide.showPanelVoteEvent = async () => {
                var voteEventEntity = VoteEventService.Instance.GetCurrentVoteEvent();
                if (voteEventEntity == null) {
                    return;
                }
                await model.View.Events.ShowPanelVoteEvent(this, voteEventEntity.Id);
            };

            favouriteButton.OnClick(button => {
                ShowPanelFavourite();
            });

            jukeboxButton.OnClick(async button => {
                // NonAnimationBlock stays raised through the deploy and is lowered after Show is
                // called.
                model.View.NonAnimationBlock = true;
                var param = new JukeboxDialog.ShowParameter();
                jukeboxDialog = await DialogComponentBase<JukeboxDialog.ShowParameter>.DeployAsDialog(jukeboxDialogPrefab, this, null, null);
                jukeboxDialog.Show(param);
                model.View.NonAnimationBlock = false;
            });

            eventButton.OnClick(async button => {
                await model.View.Events.ShowEventListDialog(this);
            });

            // Only left clicks count. This panel and the stand image both route to the same
            // character touch.
            emoteTouchPanel.OnPointerClickAsObservable()
                .Where(d => d.button == PointerEventData.InputButton.Left)
                .Subscribe(
                    d => {
                        home.TouchCharacter();
                    })
                .AddTo(Disposables);

            standImage.OnPointerClickAsObservable()
                .Where(d => d.button == PointerEventData.InputButton.Left)
                .Subscribe(
                    d => {
                        home.TouchCharacter();
                    })
                .AddTo(Disposables);

            presentButton.OnClick(async button => {
                await model.Loader.Load(SceneFlag.Present);
            });

            expenditionButton.OnClick(async button => {
                await model.Loader.Load(SceneFlag.Expedition);
            });

            // The gacha event is looked up again on click, since it may have ended after Bind. If
            // there is no event, the click does nothing.
            eventPortalButton.OnClick(async _ => {
                var currentEvent = EventService.Instance.GetEvent(GeServerAgent.Model.Entity.Define.EventType.Gacha);
                if (currentEvent == null) {
                    return;
                }
                var eventId = currentEvent.Id;
                await model.View.Events.ShowPanelEvent(this, eventId);
            });

            menuCustomizeButton.OnClick(button => {
                ShowMenuCustomize(model);
            });

            // touchArea.raycastTarget and homeUIHiddenButton.interactable form a two-state toggle.
            // Visible menus mean raycast off and button on; hiding flips both. The touch area
            // handler below does the reverse, so only one of the two controls can act at a time.
            homeUIHiddenButton.OnClick(button => {
                if (!touchArea.raycastTarget) {
                    home.IsHidenHomeUI = false;

                    // Hide and show use the same 0.25-second sine ease, so the two motions mirror
                    // each other.
                    var time = 0.25f;
                    var easeType = CurveUtil.Easing.SinEaseInOut;

                    moveHidenUI?.Dispose();
                    // The four panel tweens run in parallel under a single handle.
                    moveHidenUI = Observable.WhenAll(
                        righMenuRect.Anim().MoveTo(rightMenuHidePos, time, easeType),
                        highRightMenuRect.Anim().MoveTo(highRightMenuHidePos, time, easeType),
                        lowerRightMenuRect.Anim().MoveTo(lowerRightMenuHidePos, time, easeType),
                        shortcutMenuRect.Anim().MoveTo(shortcutMenuHidePos, time, easeType)
                    ).Subscribe();

                    touchArea.raycastTarget = true;
                    homeUIHiddenButton.interactable = false;
                }
            });

            // Tapping the background while the menus are hidden moves them back to their show
            // positions and restores the toggle.
            touchArea.OnPointerClickAsObservable()
                .Where(d => d.button == PointerEventData.InputButton.Left)
                .Subscribe(
                    d => {
                        //クリック押下で有効
                        if (!homeUIHiddenButton.interactable) {
                            home.IsHidenHomeUI = true;
                            var time = 0.25f;
                            var easeType = CurveUtil.Easing.SinEaseInOut;

                            moveDisplayUI?.Dispose();
                            moveDisplayUI = Observable.WhenAll(
                                righMenuRect.Anim().MoveTo(rightMenuShowPos, time, easeType),
                                highRightMenuRect.Anim().MoveTo(highRightMenuShowPos, time, easeType),
                                lowerRightMenuRect.Anim().MoveTo(lowerRightMenuShowPos, time, easeType),
                                shortcutMenuRect.Anim().MoveTo(shortcutMenuShowPos, time, easeType)
                            ).Subscribe();

                            touchArea.raycastTarget = false;
                            homeUIHiddenButton.interactable = true;
                        }
                    })
                .AddTo(Disposables);

            // Badges refresh on each status update; SetNoticeCount caps the shown number at 99+.
            home.OnRefreshStatus.Subscribe(_ => {
                SetNoticeCount(presentsCountRoot, home.Status.UnopenedCount);
                SetNoticeCount(missionCountRoot, home.Status.AchievedCommonMissionCount);

                // The expedition markers change only when the expedition scene is shown; otherwise
                // they keep their last state.
                if (ExpeditionService.Instance.GetIsShowExpeditionScene()) {
                    completeExpeditionInfo.gameObject.SetActive(ExpeditionService.Instance.GetCompleteExpedition());
                    // The possible marker needs no completed expedition and a free squad. With 3
                    // squads and 2 sortied it shows; with all 3 sortied it hides.
                    possibleExpeditionInfo.gameObject.SetActive(
                        !ExpeditionService.Instance.GetCompleteExpedition() &&
                        ExpeditionService.Instance.GetExpeditionSquadNum() >
                        ExpeditionService.Instance.GetExpeditionsortieSquadNum().Count);
                }
            }).AddTo(Disposables);

            home.OnLoadResource.Subscribe(_ => {
                banner.Load(model);
            }).AddTo(Disposables);

            // OnEnterMyLayer runs each time the home model reports Ready, not only the first time.
            home.OnCurrentState.Where(s => s == HomeState.Ready)
                .Subscribe(s => {
                    OnEnterMyLayer(model);
                })
                .AddTo(Disposables);

            // Tutorial steps call public methods of this binder by name through reflection.
            // ObjectType, when present, is passed as the single argument; otherwise the method is
            // called with none. An unknown name yields null and is skipped. The subscription is
            // tied to both the game object and the home model.
            home.TutorialModel.OnInvokeMethod.Subscribe(arg => {
                if (arg == null) return;
                var method = this.GetType().GetMethod(arg.MethodName);
                object[] param = arg.ObjectType != null ? new object[] { arg.ObjectType } : null;
                method?.Invoke(this, param);
            }).AddTo(gameObject).AddTo(home);

            home.InitTouchTemplate(TouchAreaTemplate);

            // A null unit hides the stand image. A texture that fails to load leaves the current
            // image unchanged.
            home.OnHomeUnitForStandImage.Subscribe(async homeUnit => {
                if (homeUnit == null) {
                    standImage.gameObject.SetActive(false);
                } else {
                    var texture = await UnitStandImageSetting.CreateInstance(homeUnit.UnitId, homeUnit.VariationNo).Load(true);
                    if (null != texture) {
                        var resourceViewSetting = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(homeUnit.UnitId, homeUnit.VariationNo);
                        standImage.SetStandImage(texture, resourceViewSetting);
                        standImage.gameObject.SetActive(true);
                        // The touch area parent moves to the image center at unit scale before
                        // body touch regions are set up for the unit.
                        home.TouchAreaParent.position = standImageCenter.position;
                        home.TouchAreaParent.localScale = Vector3.one;

                        home.UnitBodyTouch(homeUnit.UnitId);
                    }
                }
            });

            // During the tutorial the panel mission button is shown. The tutorial completion
            // callback hides it again.
            if (TutorialInfo.Instance.IsTutorialActive()) {
                panelMissionButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("panel_mission_Logo");
                panelMissionButton.gameObject.SetActive(true);

                //すでにチュートリアルが終わっている場合はイベントが呼ばれないので、ボタンを消す
                if (home.TutorialModel.CompletedTutorial == null) {
                    // Assigns when no handler exists and adds otherwise, so earlier completion
                    // handlers still run.
                    home.TutorialModel.CompletedTutorial = () => panelMissionButton.gameObject.SetActive(false);
                } else {
                    home.TutorialModel.CompletedTutorial += () => panelMissionButton.gameObject.SetActive(false);
                }
            }
            aprilEventButton.OnClick(_ => {
                ShowAprilDialog(model);
            });
        }

        /// <summary>
        /// A count of 0 or less hides the badge, 1 to 99 shows the number, and 100 or more shows
        /// 99+. The notice object needs a Text child.
        /// </summary>
        private void SetNoticeCount(GameObject notice, int count) {
            if (count > 0) {
                notice.SetActive(true);
                notice.GetComponentInChildren<Text>().text = count > 99 ? "99+" : count.ToString();
            } else {
                notice.SetActive(false);
            }
        }

        /// <summary>
        /// Skipped while the tutorial is active; otherwise reloads the special frame slide from
        /// SceneModel.
        /// </summary>
        private async Task RefreshSpecialFrameButton(HomeModel model) {
            if (TutorialInfo.Instance.IsTutorialActive()) {
                return;
            }

            await specialFlameSlide.load(SceneModel);
        }

        /// <summary>
        /// Runs on HomeState.Ready. It rebinds the banner click handler with the current model and
        /// tells the tutorial that the binder is deployed. The two event buttons show only when
        /// server time falls inside the window, inclusive at both ends.
        /// </summary>
        protected void OnEnterMyLayer(SceneModel model) {
            banner.OnClick = async b => {
                await OnBannerClick(model, b);
            };
            _homeModel.TutorialModel.DeployedHomeButtonBinder();

            var now = TimeService.Instance.NowOnServer;
            friSisButton.gameObject.SetActive(friSisStartTime <= now && now <= friSisEndTime);
            aprilEventButton.gameObject.SetActive(friSisStartTime <= now && now <= friSisEndTime);
        }

        /// <summary>
        /// Event, raid and vote destinations open panels in place. These cases read
        /// DestinationId.Value, so a null id throws. Every other destination goes to the loader
        /// with its id and URL as given.
        /// </summary>
        private async Task OnBannerClick(SceneModel model, HomeBannerEntity banner) {
            switch (banner.Destination) {
                case DestinationPageType.EventDetail: {
                        await model.View.Events.ShowPanelEvent(this, banner.DestinationId.Value);
                        break;
                    }
                case DestinationPageType.EventRaidDetail: {
                        var showParameter = new RaidEvent.ShowParameter() {
                            RaidEvent = RaidEventService.Instance.GetRaidEventEntity(banner.DestinationId.Value)
                        };
                        await model.View.Events.ShowPanelRaidEvent(showParameter, this);
                        break;
                    }
                case DestinationPageType.EventVoteDetail: {
                        await model.View.Events.ShowPanelVoteEvent(this, banner.DestinationId.Value);
                        break;
                    }
                default:
                    await model.Loader.LoadAsync(model, banner.Destination, banner.DestinationId,
                        banner.DestinationUrl);
                    break;
            }
        }

        /// <summary>
        /// Stops the current voice and plays the mission clear voice for the home character before
        /// deploying. The finally clears the deploying flag even if the deploy throws; the cache
        /// then stays null, so a later request can try again.
        /// </summary>
        private async Task ShowPanelMissionDialog() {
            if (_panelMissionDialogChache == null && !_panelMissionDialogDeploying) {
                _panelMissionDialogDeploying = true;
                SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
                var path = VoiceSetting.CreateInstance(string.Format("{0}", _homeModel.CharacterUnitId), VoiceType.MissionClear);
                path.PlayVoice();
                try {
                    _panelMissionDialogChache = await DialogComponentBase<PanelMissionDialog.ShowParameterType>.DeployAsDialog(_panelMissionDialogPrefab, this, null, null);
                } finally {
                    _panelMissionDialogDeploying = false;
                }
                // When the dialog closes itself, it goes through ClosePanelMissionDialog, which
                // clears the cache.
                var param = new PanelMissionDialog.ShowParameterType {
                    OnClose = ClosePanelMissionDialog
                };
                _panelMissionDialogChache.Show(param);
            }
        }

        /// <summary>
        /// Removes the dialog from DeployedComponents before hiding it and dropping the cache.
        /// </summary>
        private void ClosePanelMissionDialog() {
            if (DeployedComponents.Contains(_panelMissionDialogChache)) {
                DeployedComponents.Remove(_panelMissionDialogChache);
            }
            _panelMissionDialogChache.Hide();
            _panelMissionDialogChache = null;
        }

        /// <summary>
        /// The async work runs inside a subscription, so the click handler itself stays
        /// synchronous. The null check blocks a second deploy while a dialog is held.
        /// </summary>
        private void ShowPanelFavourite() {
            Observable.ReturnUnit().Subscribe(async _ => {
                if (_favouriteDialog != null)
                    return;

                _favouriteDialog = await DialogComponentBase<FavouriteDialog.ShowParameterType>.DeployAsDialog(favouritePrefab, this, null, null);
                var param = new FavouriteDialog.ShowParameterType();
                // Choosing a unit asks the home model for its home unit entity. Closing the dialog
                // re-initialises the emote player with the chosen unit.
                param.OnChange = ChangeFavaurite;

                param.OnClose = ReloadEmotePlayer;

                _favouriteDialog.Show(param);
            });
        }

        private HomeUnitEntity ChangeFavaurite(HomeUnitEntity afterUnitInfo) {
            return _homeModel.GetHomeUnit(afterUnitInfo);
        }

        private void ReloadEmotePlayer(HomeUnitEntity unitInfo) {
            _homeModel.InitializeEmotePlayer(unitInfo);
        }

        /// <summary>
        /// Returns a cold observable, so nothing happens until it is subscribed. It disables the
        /// button, squashes it to 1.2 by 0.8 over 0.2 s, then returns it to 1 by 1 over 0.2 s on
        /// the UI time node. interactable is left false.
        /// </summary>
        public IObservable<Unit> ClickAnimation(Button button) {
            var buttonRect = button.GetComponent<RectTransform>();
            return Observable.Return(Unit.Default)
                .SelectMany(_ => {
                    button.interactable = false;
                    return buttonRect.MoveScaleTo(new Vector2(1.2f, 0.8f), 0.2f, TimeNode.UI);
                })
                .SelectMany(_ => {
                    return buttonRect.MoveScaleTo(new Vector2(1, 1), 0.2f, TimeNode.UI);
                });
        }

        private void OnLeaveMyLayer() {
            presentsCountRoot.SetActive(false);
            standImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Public entry for the friSis button. It starts loading the shooting title scene without
        /// awaiting it.
        /// </summary>
        public void OnClickFriSisButton() {
            ChangeFriSis();
        }

        private async Task ChangeFriSis() {
            await SceneModel.Loader.Load(SceneFlag.ShootingTitle);
        }

        /// <summary>
        /// The panel component is fetched one frame after the dialog passes in its content object.
        /// The confirm callback saves the menu, then rebuilds the shortcuts.
        /// </summary>
        private void ShowMenuCustomize(SceneModel model) {
            HomeMenuCustomizeDialogPanel homeMenuCustomize = null;

            model.View.ShowConfirmDialog("ホームアイコンカスタマイズ", customizePanelPrefab.gameObject, async () => {
                await homeMenuCustomize.UpdateMenuAsync();
                SetShortCutsInfo(model);
            }, () => { }, (obj, ok, close) => {
                Observable.ReturnUnit().DelayFrame(1).Subscribe(_ => {
                    homeMenuCustomize = obj.GetComponent<HomeMenuCustomizeDialogPanel>();
                    homeMenuCustomize.Initialize();
                }).AddTo(this);
            }, "確定", "閉じる", false);
        }

        /// <summary>
        /// Rebuilds the shortcuts from HomeService's custom menu. Old click subscriptions are
        /// disposed first so handlers don't pile up, then button i takes value i. shortCutValues
        /// needs at least as many entries as there are buttons.
        /// </summary>
        private void SetShortCutsInfo(SceneModel model) {
            shortCutValues.Clear();
            shortCutValues.AddRange(HomeService.Instance.GetHomeCustomMenu());

            if (shortcutsUpdate.Count > 0) {
                foreach (var disposable in shortcutsUpdate) {
                    disposable?.Dispose();
                }

                shortcutsUpdate.Clear();
            }

            for (var i = 0; i < shortcutsButtons.Count; i++) {
                shortcutsButtons[i].gameObject.SetActive(true);

                // Quest destinations go through TransitionQuestPage; the others load a scene
                // directly. Unknown values hide the button.
                var shortcutUiValue = (UiSceneType) shortCutValues[i];

                switch (shortcutUiValue) {
                    case UiSceneType.ADVENTURE:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_story_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(_ => {
                            _homeModel.TransitionQuestPage.OnNext(QuestType.Adventure);
                        }));
                        break;
                    case UiSceneType.COOK:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_cook_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            await model.Loader.Load(SceneFlag.Cook);
                        }));
                        break;
                    case UiSceneType.CRAFT:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_craft_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            await model.Loader.Load(SceneFlag.Craft);
                        }));
                        break;
                    case UiSceneType.DAYOFWEEK:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_dayofweek_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(_ => {
                            _homeModel.TransitionQuestPage.OnNext(QuestType.DayOfWeek);
                        }));
                        break;
                    case UiSceneType.DUNGEON:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_dungeon_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(_ => {
                            _homeModel.TransitionQuestPage.OnNext(QuestType.Dungeon);
                        }));
                        break;
                    case UiSceneType.EVENT:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_event_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(_ => {
                            _homeModel.TransitionQuestPage.OnNext(QuestType.Event);
                        }));
                        break;
                    case UiSceneType.EXCHANGE:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_exchange_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Exchange,ExchangeType.OnceOnly_2);
                        }));
                        break;
                    case UiSceneType.Fishing:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_fishing_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            await model.Loader.Load(SceneFlag.Fishing);
                        }));
                        break;
                    case UiSceneType.FRIEND:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_friend_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            // The office tab is set on the page model before loading, so the
                            // office scene opens on that tab.
                            SceneModel.FindModel<OfficePageModel>().InitialOfficeTabType = OfficeTabType.Friend;
                            await SceneModel.Loader.Load(SceneModel, SceneFlag.DearEvent, ViewLayerFlagName.FriendMain);
                        }));
                        break;
                    case UiSceneType.FRIENDSHIP:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_friendship_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            SceneModel.FindModel<OfficePageModel>().InitialOfficeTabType = OfficeTabType.Dear;
                            await model.Loader.Load(SceneFlag.DearEvent);
                        }));
                        break;
                    case UiSceneType.ITEM:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_item_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(async _ => {
                            SceneModel.FindModel<OfficePageModel>().InitialOfficeTabType = OfficeTabType.Item;
                            await SceneModel.Loader.Load(SceneModel, SceneFlag.DearEvent, ViewLayerFlagName.ItemMain);
                        }));
                        break;
                    case UiSceneType.RAID:
                        shortcutsButtons[i].image.sprite =
                            SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas.GetSprite("home_raid_icon");
                        shortcutsUpdate.Add(shortcutsButtons[i].OnClickAsObservable().Subscribe(_ => {
                            _homeModel.TransitionQuestPage.OnNext(QuestType.Raid);
                        }));
                        break;
                    default:
                        // Each button is reactivated at the top of every pass, so a button hidden
                        // here can reappear after a later menu change.
                        shortcutsButtons[i].gameObject.SetActive(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the april panel in a confirm dialog. As with the customize dialog, the panel is
        /// initialised one frame later with this binder and the home model.
        /// </summary>
        private void ShowAprilDialog(SceneModel model) {
            HomeMenuAprilDialogPanel homeMenuAprilPanel = null;

            model.View.ShowConfirmDialog(true, aprilPanelPrefab.gameObject, (obj, ok, close) => {
                Observable.ReturnUnit().DelayFrame(1).Subscribe(_ => {
                    homeMenuAprilPanel = obj.GetComponent<HomeMenuAprilDialogPanel>();
                    homeMenuAprilPanel.Initialize(this, _homeModel);
                }).AddTo(this);
            }, true);
        }
    }
}

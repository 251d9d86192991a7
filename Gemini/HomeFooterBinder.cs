/*
 * Drives the home screen footer: seven navigation buttons, their notice badges, campaign badges
 * and seasonal event particles, all fed by streams from the scene loader, view layers and
 * HomeModel. Bind is called with the scene model. It snapshots the footer's shown position,
 * derives a hidden one, subscribes the streams (most into Disposables), loads button sprites from
 * the menu atlas and attaches click handlers that load scenes only when
 * model.World.isChangedBackground is true. Notice icons refresh on every load completion, and the
 * quest check is asynchronous. Tutorial scenarios reach the buttons by calling public methods by
 * name through reflection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Raid;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using Gemini.Tutorial;
using Gemini.UI.Anim;
using NLayer;

namespace Gemini {
    public class HomeFooterBinder : DefaultBinder {
        
        /// <summary>
        /// Navigation buttons set in the inspector; Bind replaces their sprites with atlas sprites
        /// of matching names.
        /// </summary>
        [SerializeField] private Button backButton;
        [SerializeField] private Button questButton;
        [SerializeField] private Button townButton;
        [SerializeField] private Button unitButton;
        [SerializeField] private Button gachaButton;
        [SerializeField] private Button shopButton;
        [SerializeField] private Button officeButton;

        
        /// <summary>
        /// Badge objects switched on and off by the notice and campaign streams, and by the service
        /// checks in UpdateNoticeIcon.
        /// </summary>
        [SerializeField] private GameObject questNoticeIcon;
        [SerializeField] private GameObject townNoticeIcon;
        [SerializeField] private GameObject unitNoticeIcon;
        [SerializeField] private GameObject gachaNoticeIcon;
        [SerializeField] private GameObject shopNoticeIcon;
        [SerializeField] private GameObject officeNoticeIcon;
        [SerializeField] private Image unitEnhanceCampaignImage;
        [SerializeField] private Image recipeCampaignImage;
        [SerializeField] private GameObject eventParticle;
        [SerializeField] private GameObject eventParticleDaylight;
        [SerializeField] private GameObject eventParticleNight;
        [SerializeField] private Image shopCampaignImage;
        
        /// <summary>
        /// Bounds of the event window used by both particle methods: the start is inclusive and the
        /// end exclusive. Both are parsed once per instance with DateTime.Parse, which follows the
        /// current culture's date format.
        /// </summary>
        private readonly DateTime eventStartAt = DateTime.Parse("2021/12/08 12:00:00");
        private readonly DateTime eventEndAt = DateTime.Parse("2021/12/28 12:00:00");
        
        /// <summary>
        /// Holds the pending async quest-notice check, so a newer Home load can dispose the older
        /// one before starting its own.
        /// </summary>
        private IDisposable noticeIconDisposable;
        
        [SerializeField] private RectTransform footerBase;
        /// <summary>
        /// Set once in Bind. The hidden position is the shown position moved down by twice the
        /// footer height, so a 120-high footer at y=0 hides at y=-240.
        /// </summary>
        private Vector2 footerShowPos;
        private Vector2 footerHidePos;
        /// <summary>
        /// Current slide animation subscription; it is disposed before a new slide starts so two
        /// moves never compete for footerBase.
        /// </summary>
        private IDisposable moveFooter;
        
        public override void Bind(SceneModel model) {
            shopCampaignImage.gameObject.SetActive(false);
            var homeModel = model.FindModel<HomeModel>();
            homeModel.SetHomeFooterLayerName(gameObject.name);
            
            // Copied once, so any later change to footerBase's anchored position does not update
            // the shown target.
            footerShowPos = new Vector2(footerBase.anchoredPosition.x, footerBase.anchoredPosition.y);
            footerHidePos = new Vector2(footerShowPos.x, footerShowPos.y - footerBase.rect.height * 2);

            // ロード完了したらバックボタンの表示、非表示
            model.Loader.OnLoadCompleted
                .Subscribe(sceneFlag => {
                    // The back button is hidden only on the Home scene and shown after every other
                    // scene load.
                    backButton.gameObject.SetActive(sceneFlag != SceneFlag.Home);
                })
                .AddTo(Disposables);
            
            // ビューレイヤーの表示、非表示
            model.View.OnLayerLeaveFrom(ViewLayerFlagName.HomeMain)
                .Subscribe(layerFlag => {
                    // Leaving the home main layer turns off all three particle objects. Returning
                    // re-evaluates only the day and night pair, so eventParticle stays off unless
                    // ChangeParticleActive is called.
                    eventParticle.gameObject.SetActive(false);
                    eventParticleDaylight.gameObject.SetActive(false);
                    eventParticleNight.gameObject.SetActive(false);
                })
                .AddTo(Disposables);
            
            model.View.OnLayerChangeTo(ViewLayerFlagName.HomeMain)
                .Subscribe(layerFlag => {
                    // While a tutorial runs, particles are not turned back on when the player
                    // returns to the home main layer.
                    if (!TutorialInfo.Instance.IsTutorialActive())
                    {
                        ChangeParticleActiveDayAndNight();
                    }
                })
                .AddTo(Disposables);
            
            // 遷移タイミングでのお知らせアイコンの更新を行う
            model.Loader.OnLoadCompleted
                .Subscribe(f => {
                    // Runs after every scene load, so the town badge is recomputed on each
                    // transition.
                    UpdateNoticeIcon(f);
                }).AddTo(Disposables);
            
            homeModel.OnGachaNotice
                .Subscribe(b => {
                    gachaNoticeIcon.SetActive(b);
                }).AddTo(Disposables);
            
            
            homeModel.OnShopNotice
                .Subscribe(b => {
                    shopNoticeIcon.SetActive(b);
                }).AddTo(Disposables);
            
            
            homeModel.OnFriendNotice
                .Subscribe(b => {
                    officeNoticeIcon.SetActive(b);
                }).AddTo(Disposables);
            
            
            homeModel.OnRaidNoticeActive
                .Subscribe(active => {
                    // This badge is also written by UpdateNoticeIconAsync, so whichever of the two
                    // runs last decides what is shown.
                    questNoticeIcon.SetActive(active);
                }).AddTo(Disposables);
                        
            homeModel.OnIsCampaign
                .Subscribe(b => {
                    shopCampaignImage.gameObject.SetActive(b);
                }).AddTo(Disposables);
                 
            homeModel.OnIsUnitEnhanceCampaign
                .Subscribe(b =>
                {
                    unitEnhanceCampaignImage.gameObject.SetActive(b);
                }).AddTo(Disposables);
            
            homeModel.OnIsRecipeCampaign
                .Subscribe(b =>
                {
                    recipeCampaignImage.gameObject.SetActive(b);
                }).AddTo(Disposables);

            // A value of true slides the footer into view, and false slides it out of view.
            homeModel.OnIsHidenHomeUI
                .Subscribe(b => {
                    HomeUIHidden(b);
                });
            
            
            // Each lookup goes through the SpriteAtlasCache singleton's menu atlas, so that cache
            // must be available before Bind runs.
            backButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("backButton");
            unitButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("unitButton");
            townButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("townButton");
            officeButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("officeButton");
            questButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("questButton");
            shopButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("shopButton");
            gachaButton.image.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.MenuAtlas
                .GetSprite("gachaButton");

            
            backButton.OnClick(async (_) => {
                try {
                    var backActionExecuted = false;
                    // The current context can take over the back press; a true result stops any
                    // further history navigation.
                    if (model.View.ContextBackAction != null)
                    {
                        backActionExecuted = await model.View.ContextBackAction();
                    }

                    // リソースをロードしたビューレイヤーの場合は、バックボタンを押してもビューレイヤーの履歴を操作しない
                    if (!backActionExecuted && !model.View.ViewLayerHistoryBack() && model.World.isChangedBackground) {
                        await model.Loader.HistoryBack();
                    }
                } catch (Exception e) {
                    GeLogger.Error(e);
                    throw;
                }
            });
            unitButton.OnClick(async _ => {
                // A tutorial can ban this button, and a ban makes the click do nothing.
                if (homeModel.TutorialModel.IsBanButton(unitButton)) return;
                if (model.World.isChangedBackground) {
                    await model.Loader.Load(SceneFlag.PartyEdit, true);
                }
            });
            
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                // Registers a hook that restores raycasts on the unit button's graphic when the
                // tutorial completes. If a hook already exists, += appends to it so the earlier
                // handlers still run.
                if (homeModel.TutorialModel.CompletedTutorial == null)
                {
                    homeModel.TutorialModel.CompletedTutorial = () =>
                    {
                        unitButton.targetGraphic.raycastTarget = true;
                    };
                }
                else
                {
                    homeModel.TutorialModel.CompletedTutorial += () =>
                    {
                        unitButton.targetGraphic.raycastTarget = true;
                    };
                }
            }
            
            townButton.OnClick(async _ => {
                if (model.World.isChangedBackground) {
                    await model.Loader.Load(SceneFlag.HeadQuarter, true);
                }
            });
            officeButton.OnClick(async _ => {
                if (model.World.isChangedBackground) {
                    await model.Loader.Load(SceneFlag.DearEvent, true);
                }
            });
            // Unlike the other buttons, this one loads no scene itself; it pushes QuestType.Raid
            // to TransitionQuestPage for its subscribers to act on.
            questButton.OnClick(_ => {
                if (model.World.isChangedBackground) {
                    homeModel.TransitionQuestPage.OnNext(QuestType.Raid);
                }
            });
            shopButton.OnClick(async _ => {
                if (model.World.isChangedBackground) {
                    await model.Loader.Load(SceneFlag.Shop, true);
                }

                
            });
            gachaButton.OnClick(async _ => {
                // Checks the ban list directly, whereas the unit button asks IsBanButton.
                if (homeModel.TutorialModel.ButtonClickBanList.Contains(gachaButton)) return;
                if (model.World.isChangedBackground) {
                    await model.Loader.Load(SceneFlag.Gacha, true);
                }
            });

            BindForTutorial(homeModel);
        }

        /// <summary>
        /// The town badge lights if any headquarter place that is Launched, UnderConstruction or
        /// Developing has an EndAt at or before server time, or if any recipe has reached its
        /// CompleteAt. For example, one place still Developing with an EndAt a minute ago is
        /// enough. The quest check that follows runs only when the loaded scene is Home.
        /// </summary>
        private void UpdateNoticeIcon(SceneFlag flag) {
            // 状態だけで判定できる建物をチェック
            townNoticeIcon.SetActive(HeadQuarterService.Instance.GetAllPlaces()
                .Any(p => (p.State == HeadQuarterPlaceState.Launched ||
                           p.State == HeadQuarterPlaceState.UnderConstruction ||
                           p.State == HeadQuarterPlaceState.Developing) &&
                          p.EndAt <= TimeService.Instance.NowOnServer) || RecipeService.Instance.GetRecipeProgresses()
                .Any(p => p.CompleteAt <= TimeService.Instance.NowOnServer));
            
            if (flag != SceneFlag.Home) return;
            
            noticeIconDisposable?.Dispose();
            // ReturnUnit emits once, so the async check starts right away, and a failure is passed
            // to ExceptionHandler instead of going unobserved.
            noticeIconDisposable = Observable.ReturnUnit()
                .Subscribe(async _ => {
                    try {
                        await UpdateNoticeIconAsync();
                    } catch (Exception ex) {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                    }
                });
        }

        private async Task UpdateNoticeIconAsync()
        {
            // Awaits the raid service and sets the quest badge from its answer.
            questNoticeIcon.SetActive(await RaidService.Instance.ExistActiveQuest());
        }

        private void HomeUIHidden(bool IsNotHidden)
        {
            // Each slide lasts 0.25 seconds with a sine ease-in-out curve.
            var duration = 0.25f;
            var easing = CurveUtil.Easing.SinEaseInOut;
            moveFooter?.Dispose();
            IObservable<UIAnimationExtensions.IAnimation> footer;
            if (IsNotHidden) {
                footer = footerBase.Anim().MoveTo(footerShowPos, duration, easing);
            } else {
                footer = footerBase.Anim().MoveTo(footerHidePos, duration, easing);
            }

            // WhenAll wraps the single animation stream. Keeping the subscription lets the next
            // call dispose it and interrupt a slide that is still running.
            moveFooter = Observable.WhenAll(footer).Subscribe();
        }
        
        
        /// <summary>
        /// 現時刻でイベントパーティクルの状態を切り替え
        /// </summary>
        public void ChangeParticleActive()
        {
            var now = TimeService.Instance.NowOnServer;
            // The event particle is on only from eventStartAt up to, but not including,
            // eventEndAt, measured in server time.
            if (eventStartAt <= now && eventEndAt > now)
            {
                eventParticle.gameObject.SetActive(true);
            }
            else
            {
                eventParticle.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// 現時刻で昼と夜のイベントパーティクルの状態を切り替え
        /// </summary>
        public void ChangeParticleActiveDayAndNight()
        {
            var now = TimeService.Instance.NowOnServer;
            if (eventStartAt <= now && eventEndAt > now)
            {
                // Hours 5 through 16 of server time count as daylight and all other hours as
                // night, so 17:00 already shows the night particle. The two conditions are
                // complements, so inside the window exactly one particle is active.
                if(now.Hour >= 5 && now.Hour < 17)
                {
                    eventParticleDaylight.gameObject.SetActive(true);
                    eventParticleNight.gameObject.SetActive(false);
                }
                else if (now.Hour < 5 || now.Hour >= 17)
                {
                    eventParticleDaylight.gameObject.SetActive(false);
                    eventParticleNight.gameObject.SetActive(true);
                }
            }
            else
            {
                // Outside the event window both day and night particles are switched off.
                eventParticleDaylight.gameObject.SetActive(false);
                eventParticleNight.gameObject.SetActive(false);
            }
        }

        private void BindForTutorial(HomeModel homeModel)
        {
            //  Scenario からの操作受け渡し用
            homeModel.TutorialModel.OnInvokeMethod
                .Subscribe(arg =>
                {
                    if (arg == null)
                    {
                        return;
                    }

                    // Resolves a public method of this component by name, and an unknown name is
                    // ignored. ObjectType is passed as the single argument, or null arguments are
                    // passed for a parameterless method. The subscription ends when either this
                    // component or homeModel is disposed.
                    var method = GetType().GetMethod(arg.MethodName);
                    var mArg = arg.ObjectType != null ? new object[] { arg.ObjectType } : null;
                    method?.Invoke(this, mArg);
                })
                .AddTo(this)
                .AddTo(homeModel);

            //  Footer 受け渡し
            homeModel.TutorialModel.Footer.OnHomeFooterOfficeButton.Subscribe(
                footer => { footer.SendFooterOfficeButtonToScenario?.Invoke(officeButton); }).AddTo(this).AddTo(homeModel);
        }

        /// <summary>
        /// Called by name from OnInvokeMethod. If obj is an Action&lt;Button&gt;, it receives the
        /// gacha button; any other object is ignored.
        /// </summary>
        public void SendFooterGachaButtonToScenario(object obj)
        {
            if (obj is Action<Button> actionForGachaButton)
            {
                actionForGachaButton(gachaButton);
            }
        }
        
        /// <summary>
        /// Same handoff as the gacha method, but for the unit button.
        /// </summary>
        public void SendFooterUnitButtonToScenario(object obj)
        {
            if (obj is Action<Button> actionForUnitButton)
            {
                actionForUnitButton(unitButton);
            }
        }
    }
}

/*
 * Drives the home screen through a HomeState reactive property that GoToNextState steps forward,
 * plus UniRx subjects and reactive properties that binders subscribe to. LoadAsync calls
 * ReloadAsync only after the Title scene. ReloadAsync loads HomeModelResource, raises
 * OnLoadResource and, outside the tutorial, runs ReloadStatusAsync before raising
 * OnRefreshParameter. ReloadStatusAsync fetches status from HomeService, loads popup and login
 * bonus images from it and sets the notice flags. The reload methods report exceptions to
 * ExceptionHandler instead of rethrowing them, and the HomeCharacterBinder is looked up from the
 * SceneRoot on first use.
 */
using System;
using System.Threading.Tasks;

using UniRx;
using UnityEngine;
using UnityEngine.UI;

using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Entity.ViewModel.LoginBonus;
using GeServerAgent.Model.Entity.ViewModel.LoginPopup;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Tutorial;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;

namespace Gemini
{
    /// <summary>
    /// ホーム画面駆動メインロジック
    /// </summary>
    public class HomeModel : PageModelBase, ISceneAsyncModel
    {
        /// <summary>
        /// Created on first read and reused after that, so every caller shares one
        /// HomeTutorialModel.
        /// </summary>
        public HomeTutorialModel TutorialModel
        {
            get
            {
                if(this._tutorialModel == null)
                {
                    this._tutorialModel = new HomeTutorialModel();
                }
                return this._tutorialModel;
            }
        }
        
        public TutorialEntity TutorialNextEntity
        {
            get => this._tutorialNextEntity;
            set => this._tutorialNextEntity = value;
        }

        /// <summary>
        /// 遅延読み込みを行うホーム画面リソースロジック
        /// </summary>
        [SerializeField] private HomeModelResource resource;

        /// <summary>
        /// ホーム画面リソースロジック
        /// </summary>
        public HomeModelResource Resource { get { return this.resource; } }

        /// <summary>
        /// ホーム画面状態を取得します
        /// </summary>
        public HomeStatus Status => HomeService.Instance.Status;

        /// <summary>
        /// Backing field for TutorialModel; stays null until that getter runs.
        /// </summary>
        private HomeTutorialModel _tutorialModel;
        
        private TutorialEntity _tutorialNextEntity;

        /// <summary>
        /// Raised by ReloadAsync right after Resource.LoadAsync finishes, so subscribers can use
        /// the background, BGM and banners but not yet the popups or login bonuses, which
        /// ReloadStatusAsync loads later.
        /// </summary>
        private Subject<Unit> loadResource = new Subject<Unit>();
        /// <summary>
        /// ホームに利用するリソースを読み込んだタイミングで通知を投げます
        /// </summary>
        public IObservable<Unit> OnLoadResource { get => this.loadResource; }

        //======================================================================

        // 現在のホーム状態
        private ReactiveProperty<HomeState> _currentState = new ReactiveProperty<HomeState>();
        /// <summary>
        /// Backed by a ReactiveProperty, so a new subscriber gets the current state at once and
        /// then each change; HomeLoginPopupBinder filters this stream for InLoginPopup.
        /// </summary>
        public IObservable<HomeState> OnCurrentState => this._currentState;
        public HomeState CurrentState {
            get => this._currentState.Value;
            // Only this class writes the state, in Initialize, ReloadAsync, GoToNextState and
            // EndTutorialAsync.
            private set => this._currentState.Value = value;
        }

        /// <summary>
        /// Raised in ReloadStatusAsync after popup and login bonus images are loaded, but before
        /// the notice flags are assigned.
        /// </summary>
        private Subject<Unit> refreshStatus = new Subject<Unit>();
        /// <summary>
        /// ホームステータスを再度読み込み時に通知
        /// </summary>
        public IObservable<Unit> OnRefreshStatus => this.refreshStatus;

        private Subject<Unit> refreshSpecialFrame = new Subject<Unit>();
        public IObservable<Unit> OnRefreshSpecialFrame => this.refreshSpecialFrame;

        public void RefreshSpecialFrame()
        {
            this.refreshSpecialFrame.OnNext(Unit.Default);
        }

        private Subject<Unit> refreshParameter = new Subject<Unit>();

        /// <summary>
        /// ホームのパラメータ（一部）の更新を行います
        /// </summary>
        public IObservable<Unit> OnRefreshParameter => this.refreshParameter;
        public void RefreshParameter()
        {
            this.refreshParameter.OnNext(Unit.Default);
        }

        private Subject<Unit> refreshStamina = new Subject<Unit>();
        public IObservable<Unit> OnRefreshStamina { get => this.refreshStamina; }
        public void RefreshStamina()
        {
            this.refreshStamina.OnNext(Unit.Default);
        }

        /// <summary>
        /// Set from status in ReloadStatusAsync: true when a gacha ticket is available or a gacha
        /// item is on sale.
        /// </summary>
        public ReactiveProperty<bool> gachaNotice = new ReactiveProperty<bool>();

        public IObservable<bool> OnGachaNotice => this.gachaNotice;
        public bool GachaNotice { set => this.gachaNotice.Value = value; }

        public ReactiveProperty<bool> shopNotice = new ReactiveProperty<bool>();

        public IObservable<bool> OnShopNotice => this.shopNotice;
        public bool ShopNotice { set => this.shopNotice.Value = value; }

        /// <summary>
        /// A plain Subject with no stored value, so only observers already subscribed when
        /// RaidNoticeActive runs receive the flag.
        /// </summary>
        public Subject<bool> raidNoticeActive = new Subject<bool>();
        public IObservable<bool> OnRaidNoticeActive { get => this.raidNoticeActive; }
        public void RaidNoticeActive(bool active)
        {
            this.raidNoticeActive.OnNext(active);
        }

        public ReactiveProperty<bool> friendNotice = new ReactiveProperty<bool>();
        public IObservable<bool> OnFriendNotice => this.friendNotice;
        /// <summary>
        /// フレンドお知らせの更新を行います
        /// </summary>
        public bool FriendNotice
        {
            get => this.friendNotice.Value;
            set => this.friendNotice.Value = value;
        }

        /// <summary>
        /// Set from status in ReloadStatusAsync: true when a campaign is running or a shop item is
        /// on sale.
        /// </summary>
        public ReactiveProperty<bool> isCampaign = new ReactiveProperty<bool>();
        /// <summary>
        /// キャンペーンお知らせの更新を行います
        /// </summary>
        public IObservable<bool> OnIsCampaign => this.isCampaign;
        public bool IsCampaign
        {
            set => this.isCampaign.Value = value;
        }

        public ReactiveProperty<bool> isUnitEnhanceCampaign = new ReactiveProperty<bool>();
        /// <summary>
        /// ユニット強化キャンペーンお知らせの更新を行います
        /// </summary>
        public IObservable<bool> OnIsUnitEnhanceCampaign => this.isUnitEnhanceCampaign;
        public bool IsUnitEnhanceCampaign
        {
            set => this.isUnitEnhanceCampaign.Value = value;
        }

        public ReactiveProperty<bool> isRecipeCampaign = new ReactiveProperty<bool>();
        /// <summary>
        /// レシピキャンペーンお知らせの更新を行います
        /// </summary>
        public IObservable<bool> OnIsRecipeCampaign => this.isRecipeCampaign;
        public bool IsRecipeCampaign
        {
            set => this.isRecipeCampaign.Value = value;
        }
        /// <summary>
        /// Queried from RecipeService on every read; a null result means no recipe campaign is
        /// being held.
        /// </summary>
        private RecipeCampaignEntity recipeCampaign => RecipeService.Instance.FindRecipeCampaignInHolding();

        public ReactiveProperty<bool> isHeldFishingEvent = new ReactiveProperty<bool>();
        /// <summary>
        /// 開催中の釣り大会情報取得
        /// </summary>
        public IObservable<bool> OnIsHeldFishingEvent => this.isHeldFishingEvent;
        public bool IsHeldFishingEvent
        {
            set => this.isHeldFishingEvent.Value = value;
        }

        /// <summary>
        /// A Subject, so each info reaches only current subscribers and nothing is kept for later
        /// ones; the header queue below works the same way.
        /// </summary>
        public Subject<TextScroller.ScrolleObjectInfo> startNewStreamHomeInfo = new Subject<TextScroller.ScrolleObjectInfo>();
        public IObservable<TextScroller.ScrolleObjectInfo> OnStartNewStreamHomeInfo => this.startNewStreamHomeInfo;

        public void StartNewStreamHomeInfo(TextScroller.ScrolleObjectInfo info)
        {
            this.startNewStreamHomeInfo.OnNext(info);
        }

        public Subject<TextScroller.ScrolleObjectInfo> enqueueHeaderInfo = new Subject<TextScroller.ScrolleObjectInfo>();

        public IObservable<TextScroller.ScrolleObjectInfo> OnEnqueueHeaderInfo => this.enqueueHeaderInfo;

        public void EnqueueHeaderInfo(TextScroller.ScrolleObjectInfo info)
        {
            this.enqueueHeaderInfo.OnNext(info);
        }

        public Subject<bool> EmoteReloadSubject = new Subject<bool>();
        public IObservable<bool> OnEmoteReload => this.EmoteReloadSubject;
        /// <summary>
        /// ゲストで起動した場合、ホームでも起動した後に
        /// モーションを再生するための通知を送る
        /// </summary>
        public void InvokeEmotePlayerReload()
        {
            // Always sends false as the payload; this method produces no other value.
            this.EmoteReloadSubject.OnNext(false);
        }
        private Subject<UnitBodyTouchEntity> touchCharacter = new Subject<UnitBodyTouchEntity>();
        /// <summary>
        /// ホーム画面に表示されているキャラクターがタッチされたイベントを知らせます
        /// </summary>
        public IObservable<UnitBodyTouchEntity> OnTouchCharacter => this.touchCharacter;
        /// <summary>
        /// body defaults to null, so observers of OnTouchCharacter must accept a null entity.
        /// </summary>
        public void TouchCharacter(UnitBodyTouchEntity body = null)
        {
            this.touchCharacter.OnNext(body);
        }

        private Subject<Unit> showSerialCode = new Subject<Unit>();
        /// <summary>
        /// Hideしているシリアル表示を表示するタイミングを知らせます
        /// </summary>
        public IObservable<Unit> OnShowSerialCode => this.showSerialCode;
        public void ShowSerialCode()
        {
            this.showSerialCode.OnNext(Unit.Default);
        }

        /// <summary>
        /// Emitted by GoToNextState when entering InTutorial from Initialize, and again on every
        /// later call while the state stays InTutorial.
        /// </summary>
        private Subject<Unit> playTutorial = new Subject<Unit>();
        public IObservable<Unit> OnPlayTutorial => this.playTutorial;

        private Subject<long> unitBodyTouch = new Subject<long>();
        public IObservable<long> OnUnitBodyTouch { get => this.unitBodyTouch; }
        public void UnitBodyTouch(long unitId)
        {
            this.unitBodyTouch.OnNext(unitId);
        }

        /// <summary>
        /// Set to true both when the tutorial starts and at the end of ReloadStatusAsync.
        /// </summary>
        public ReactiveProperty<bool> isHidenHomeUI = new ReactiveProperty<bool>();
        public IObservable<bool> OnIsHidenHomeUI => this.isHidenHomeUI;
        public bool IsHidenHomeUI
        {
            set => this.isHidenHomeUI.Value = value;
        }
        
        private ReactiveProperty<HomeUnitEntity> _homeUnitForStandImage = new ReactiveProperty<HomeUnitEntity>();
        public IObservable<HomeUnitEntity> OnHomeUnitForStandImage => this._homeUnitForStandImage;
        public HomeUnitEntity HomeUnitForStandImage {
            get => this._homeUnitForStandImage.Value;
            set => this._homeUnitForStandImage.Value = value;
        }

        /// <summary>
        /// デモ機でビルドしたときにキャラクター表示ユニットを選択できるようにするためのプロパティ
        /// </summary>
        public long CharacterUnitId { get; set; }
        /// <summary>
        /// デモ機でビルドしたときにキャラクター表示ユニットの
        /// 衣装番号を選択できるようにするためのプロパティ
        /// </summary>
        public int VariationNumber { get; set; }

        /// <summary>
        /// Pivot (0, 1) is the top-left corner; InitTouchTemplate applies it to the template's
        /// RectTransform.
        /// </summary>
        private readonly Vector2 TouchAreaPivot = new Vector2(0, 1);
        private readonly Vector2 TouchAreaAmchor = new Vector2(0, 1);

        public Image TouchAreaTemplate { get; set; }
        /// <summary>
        /// Reads TouchAreaTemplate, so InitTouchTemplate must run first; before that the template
        /// is null.
        /// </summary>
        public Transform TouchAreaParent => TouchAreaTemplate.transform.parent;

        /// <summary>
        /// Public subject for requesting a quest page change; OnTransitionQuestPage exposes the
        /// same object.
        /// </summary>
        public Subject<QuestType> TransitionQuestPage = new Subject<QuestType>();

        /// <summary>
        /// チュートリアル中かどうかを確認する
        /// </summary>
        public bool IsInTutorial => CurrentState == HomeState.InTutorial;

        public override void Initialize(SceneModel model)
        {
            // Initialize is the first step of the GoToNextState sequence.
            CurrentState = HomeState.Initialize;

            // While the scene model reports a movie playing on Android, this model's GameObject is
            // deactivated, and it is reactivated when playback stops; the subscription is tied to
            // both this component and the scene model.
            model.OnMoviePlayingForAndroid
                .Subscribe(isPlaying =>
                {
                    // Note: これを書かないと、以下のエラーがシーン遷移時に発生する
                    //   "SceneManager_UnloadSceneCompleted: Object reference not set to an instance of an object"
                    if (this != null && this.gameObject != null)
                    {
                        // this != null uses Unity's overloaded equality, which is false once the
                        // component is destroyed, so the callback does nothing after the scene
                        // unloads.
                        this.gameObject.SetActive(!isPlaying);    
                    }
                })
                .AddTo(this)
                .AddTo(model);                  
        }

        public override void Finalize(SceneModel model)
        {
        }

        public Task InitializeAsync(SceneModel model)
        {
            // Nothing needs preparing before LoadAsync, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public async Task LoadAsync(SceneModel model)
        {
            // Resources and status are reloaded only when arriving from the Title scene; other
            // transitions keep what was loaded before.
            if (model.Loader.LastScene == SceneFlag.Title)
            {
                // While the tutorial is active, loadstatus is false, so the status fetch is left
                // to EndTutorialAsync.
                await this.ReloadAsync(loadstatus: !TutorialInfo.Instance.IsTutorialActive());

                // ホーム画面表示時に一回同期を行う
                await MissionService.Instance.SyncRequiredMission();
            }
        }

        public HomeUnitEntity GetHomeUnit(HomeUnitEntity afterUnitInfo)
        {
            // Resolve the binder first, since it is looked up lazily and may still be null.
            this.SetHomeCharacterBinder();
            return this.homeCharacterBinder.GetHomeUnit(afterUnitInfo);
        }
        public void InitializeEmotePlayer(HomeUnitEntity unitInfo)
        {
            this.SetHomeCharacterBinder();
            this.homeCharacterBinder.InitializeEmotePlayer(this, unitInfo);
            // Starts releasing assets that are no longer referenced after the emote player is set
            // up; the returned operation is not awaited.
            Resources.UnloadUnusedAssets();
        }

        private HomeCharacterBinder homeCharacterBinder;
        private void SetHomeCharacterBinder()
        {
            // Looked up once from the parent SceneRoot's world and then cached; a SceneRoot must
            // exist above this component.
            if (this.homeCharacterBinder == null)
            {
                SceneRoot root = this.GetComponentInParent<SceneRoot>();
                this.homeCharacterBinder = root.GetWorldComponent<HomeCharacterBinder>();
            }
        }

        public async Task ReloadAsync(bool loadstatus = true)
        {
            try
            {
                // Keeps InTutorial during a reload so the tutorial flow is not sent back to the
                // start of the sequence.
                if (!this.IsInTutorial)
                {
                    this.CurrentState = HomeState.Initialize;
                }

                // Background, BGM and banners must be in place before OnLoadResource fires on the
                // next step.
                await this.Resource.LoadAsync();

                this.loadResource.OnNext(Unit.Default);

                // Status, popups, login bonuses and the day/night particles are refreshed only
                // outside the tutorial and when the caller asks for it; for example, LoadAsync
                // during the tutorial passes false and skips this block.
                if ((!this.IsInTutorial) && loadstatus)
                {
                    await this.ReloadStatusAsync();
                    this.ActivateHomeParticle();
                }
                // Runs whether or not the status was reloaded, but is skipped if an earlier step
                // threw.
                this.RefreshParameter();
            }
            catch (Exception e)
            {
                // Errors are reported here and not rethrown, so callers awaiting ReloadAsync
                // continue as if it had completed.
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
            }
        }

        public async Task ReloadStatusAsync()
        {
            try
            {
                this.SetHomeCharacterBinder();
                this.homeCharacterBinder.InitializeEmotePlayer(this, null);
                // Passes CharacterUnitId, which stays 0 unless assigned; the reply becomes Status,
                // which the following lines read.
                await HomeService.Instance.LoadHomeStatus(CharacterUnitId, true);

                // Popup and login bonus images come from the fresh status, so they must load after
                // LoadHomeStatus; each call replaces its list in Resource.
                await this.Resource.LoadPopupsAsync(this.Status.PopupImages);
                await this.Resource.LoadLoginBonusAsync(this.Status.LoginBonuses);
                // Raised before the notice flags below are updated, so a subscriber reading them
                // at this moment sees the previous values.
                this.refreshStatus.OnNext(Unit.Default);
                
                this.GachaNotice = Status.HasAvailableGachaTicket || Status.HasGachaItemOnSale;
                // For example, no unchecked friends but one unchecked friend request still turns
                // the friend notice on.
                this.FriendNotice = Status.HasUncheckedFriends || Status.HasUncheckedFriendRequests;
                this.IsCampaign = Status.IsCampaign || Status.HasShopItemOnSale;
                this.IsUnitEnhanceCampaign = Status.IsUnitEnhanceCampaign;
                this.IsRecipeCampaign = this.IsInHoldingRecipeCampaign();
                this.IsHeldFishingEvent = Status.IsHeldFishingEvent;
                this.IsHidenHomeUI = true;
                // Raised last, after every flag above holds its new value.
                this.RefreshSpecialFrame();
                
            }
            catch (Exception e)
            {
                // As in ReloadAsync, a failure stops the remaining steps and is only reported;
                // EndTutorialAsync still goes on to activate particles and change state afterward.
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
            }
        }

        /// <summary>
        /// レシピキャンペーン中かどうか調べる
        /// </summary>
        /// <returns><c>true</c>, レシピキャンペーン中の場合 <c>false</c>,キャンペーン中ではない場合</returns>
        private bool IsInHoldingRecipeCampaign()
        {
            return this.recipeCampaign != null;
        }

        public async Task ReloadParameterAsync()
        {
            try
            {
                // Fetches only the parameter part of the status, then signals OnRefreshParameter
                // instead of the full status refresh.
                await HomeService.Instance.LoadHomeStatusParameter(false);
                this.RefreshParameter();
            }
            catch (Exception e)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
            }
        }

        public void GoToNextState()
        {
            // Each call advances one step: Initialize, then InTutorial or InLoginBonus,
            // InLoginPopup, InRaidDefeat, InFriendPoint, InPanelMissionCompleted, InItemExpired
            // and Ready. InTutorial and Ready do not advance; the tutorial is left only through
            // EndTutorialAsync.
            switch (this.CurrentState)
            {
                case HomeState.Initialize:
                    // チュートリアル中だった場合
                    if (TutorialInfo.Instance.IsTutorialActive())
                    {
                        this.CurrentState = HomeState.InTutorial;
                        // チュートリアル中にホームボタン等を触れないようにする
                        this.IsHidenHomeUI = true;
                        this.playTutorial.OnNext(Unit.Default);
                    }
                    else
                    {
                        // ログインボーナスがあったりしたら出す
                        this.CurrentState = HomeState.InLoginBonus;
                    }
                    break;
                case HomeState.InTutorial:
                    // チュートリアルの続きをする場合
                    this.playTutorial.OnNext(Unit.Default);
                    break;
                case HomeState.InLoginBonus:
                    // ログインポップアップがあったりしたら出す
                    this.CurrentState = HomeState.InLoginPopup;
                    break;
                case HomeState.InLoginPopup:
                    // レイド襲撃中の表示
                    this.CurrentState = HomeState.InRaidDefeat;
                    break;
                case HomeState.InRaidDefeat:
                    // フレンドポイントがあったりしたら出す
                    this.CurrentState = HomeState.InFriendPoint;
                    break;
                case HomeState.InFriendPoint:
                    // ミッション完了の表示
                    this.CurrentState = HomeState.InPanelMissionCompleted;
                    break;
                case HomeState.InPanelMissionCompleted:
                    // 期限切れアイテム有効期間初期化パネル
                    this.CurrentState = HomeState.InItemExpired;
                    break;
                case HomeState.InItemExpired:
                    this.CurrentState = HomeState.Ready;
                    break;
                // Ready is final, so further calls change nothing.
                case HomeState.Ready:
                    break;
            }
        }

        public async Task EndTutorialAsync()
        {
            // Loads the status that was skipped during the tutorial, lights the particles, and
            // resumes the sequence at InLoginBonus without passing through Initialize again.
            await this.ReloadStatusAsync();
            this.ActivateHomeParticle();
            this.CurrentState = HomeState.InLoginBonus;
        }

        public void InitTouchTemplate(Image template)
        {
            this.TouchAreaTemplate = template;
            // Color is a value type, so the alpha change takes effect only when the edited copy is
            // assigned back to the template's color.
            Color templateColor = this.TouchAreaTemplate.color;
            templateColor.a = 0; //遮断性だけで透明色にしておく
            this.TouchAreaTemplate.rectTransform.pivot = this.TouchAreaPivot;
            this.TouchAreaTemplate.color = templateColor;
            this.TouchAreaTemplate.gameObject.SetActive(false);
        }

        public IObservable<QuestType> OnTransitionQuestPage => TransitionQuestPage;

        /// <summary>
        /// 遅延読み込みを行うサウンド再生ロジック
        /// </summary>
        public SpriteAtlasSetting SoundAlbumAtlasSetting => this.soundAlbumAtlasSetting;
        [SerializeField] private SpriteAtlasSetting soundAlbumAtlasSetting;

        /// <summary>
        /// パーティクルの朝と夜を切り替えるクラスの参照を探すために予め呼んでおいてもらうメソッド。
        /// </summary>
        public void SetHomeFooterLayerName(string layerName)
        {
            // Must run before ActivateHomeParticle, which looks up the footer layer by this name.
            this.homeFooterLayerName = layerName;
        }
        private string homeFooterLayerName;
        /// <summary>
        /// パーティクルの朝と夜の切り替えメソッド。
        /// </summary>
        public void ActivateHomeParticle()
        {
            // Walks the SceneRoot, the footer layer and its HomeFooterBinder on every call, with
            // no caching.
            this.GetComponentInParent<SceneRoot>()
                .GetLayer(this.homeFooterLayerName)
                .GetComponent<HomeFooterBinder>()
                .ChangeParticleActiveDayAndNight();
        }

        public void IsPlayHomeLeaveVoice(bool isPlay)
        {
            // Uses the cached binder directly, so a method that calls SetHomeCharacterBinder must
            // have run before this one.
            this.homeCharacterBinder.isLeaveVoicePlay = isPlay;
        }
    }
}

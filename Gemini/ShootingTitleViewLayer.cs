/*
 * Drives the shooting-game title screen. When the layer is bound to a scene model, it sets the
 * background and BGM, resets the button visuals and subscribes the button clicks. The three stage
 * buttons and the seed button share one shape: an immediate click effect that locks the title
 * buttons, a one-second delay, then scene loading. The reward and guide buttons open dialogs and
 * unlock the buttons once those dialogs finish. The observable subscriptions are added to
 * Disposables, and the page and layer enter/leave hooks do no work.
 */
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
	public class ShootingTitleViewLayer : PageViewLayerBase<ShootingModel>
	{
        [SerializeField]
        private Button optionButton;
        [SerializeField] private Toggle fullScreenToggleForShootingTitle;
        [SerializeField] private GameObject checkMarkForFullScreenToggle;
        [SerializeField] private Image background;
        [SerializeField] private Sprite defaultShootingBg;

        [SerializeField] private ShootingTotalScoreRewardDialogPanel totalScoreRewardDialogPrefab;
		private ShootingTotalScoreRewardDialogPanel _shootingTotalScoreRewardDialog;

        [SerializeField] private ShootingHowToPlayDialog _shootingHowToPlayDialog;

        [SerializeField] private Button nomalShootingButton;
        [SerializeField] private GameObject nomalShootingButtonTap;

        [SerializeField] private Button hardShootingButton;
        [SerializeField] private GameObject hardShootingButtonTap;

        [SerializeField] private Button totalScoreRewardButton;
        [SerializeField] private GameObject totalScoreRewardButtonTap;

        [SerializeField] private Button playGuideButton;
        [SerializeField] private GameObject playGuideButtonTap;

        [SerializeField] private Button geminiSeedButton;
        [SerializeField] private Button hideButton;

        private SceneModel _model;

        private const string ScreenButtonAudioClip = "se_558";

        private bool isShootingHoldingPeriod;


        //シーンフラグ
		public override SceneFlag MySceneFlag => SceneFlag.Shooting;
        //レイヤーフラグ
		public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.ShootingTitle;
        //通信用ICEンドポイント
		protected override GeServerAgent.Model.Entity.Define.DestinationPageType MyPageType => GeServerAgent.Model.Entity.Define.DestinationPageType.SHOOTING_TOP_PAGE;
        protected override GeServerAgent.Model.Entity.Define.UiSceneType? MySceneType => GeServerAgent.Model.Entity.Define.UiSceneType.SCREEN_SHOOTING_TOP;

        /// <summary>
        /// PageViewLayerBaseの独自の処理を記入する
        /// </summary>
        /// <param name="model"></param>
        protected override void ViewLayerBind(SceneModel model)
        {
            _model = model;

            BgmSetting bgm = BgmSetting.CreateInstance(TitleService.Instance.GetTitleResource().BgmResourceId);

            background.sprite = defaultShootingBg;
            // Sizes the background to its parent while keeping the sprite texture's aspect ratio.
            // For example, a 1920x1080 texture gives 1920/1080 ≈ 1.78; the float cast keeps
            // integer division from truncating that to 1.
            background.GetComponent<RectTransform>().StretchToParentPreserveAspect(background.sprite.texture.width / (float)background.sprite.texture.height);

            bgm.Play(true, false);

            fullScreenToggleForShootingTitle.gameObject.SetActive(false);

            // Restores every button to its untapped look before the subscriptions are set up,
            // since the click handlers swap a button for its tap image.
            ShootingButtonInitialize();

            // Do runs at click time, so the sound, BGM stop and lock happen at once; Delay then
            // holds the scene change for one second. Disposing the layer's Disposables within that
            // second drops the pending load.
            nomalShootingButton.OnClickAsObservable()
                .Do(_ =>
                {
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    AudioManager.Instance.StopBgm();
                    nomalShootingButton.gameObject.SetActive(false);
                    nomalShootingButtonTap.SetActive(true);
                    SetShootingTitleAreaButtonInteractable(false);
                })
                .Delay(TimeSpan.FromSeconds(1))
                .Subscribe(async _ =>
                {
                    // The stage id is selected and earlier unit selection and stage-clear cache
                    // are reset before game data is loaded. The scene loads only after that data
                    // has been awaited.
                    ShootingService.Instance.SetSelectStageId(1);
                    ShootingService.Instance.RemoveSelectUnits();
                    ShootingService.Instance.CacheStageClear();
                    await ShootingService.Instance.LoadGameData();
                    await model.Loader.Load(SceneFlag.Shooting);
                })
                .AddTo(Disposables);

            // Same flow as the normal button, but it selects stage 4.
            hardShootingButton.OnClickAsObservable()
                .Do(_ =>
                {
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    AudioManager.Instance.StopBgm();
                    hardShootingButton.gameObject.SetActive(false);
                    hardShootingButtonTap.SetActive(true);
                    SetShootingTitleAreaButtonInteractable(false);
                })
                .Delay(TimeSpan.FromSeconds(1))
                .Subscribe(async _ =>
                {
                    ShootingService.Instance.SetSelectStageId(4);
                    ShootingService.Instance.RemoveSelectUnits();
                    ShootingService.Instance.CacheStageClear();
                    await ShootingService.Instance.LoadGameData();
                    await model.Loader.Load(SceneFlag.Shooting);
                })
                .AddTo(Disposables);

            // Same load flow with stage id -998 and no tap-image swap. This button is not among
            // those that SetShootingTitleAreaButtonInteractable toggles.
            hideButton.OnClickAsObservable()
                .Do(_ =>
                {
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    AudioManager.Instance.StopBgm();
                    SetShootingTitleAreaButtonInteractable(false);
                })
                .Delay(TimeSpan.FromSeconds(1))
                .Subscribe(async _ =>
                {
                    ShootingService.Instance.SetSelectStageId(-998);
                    ShootingService.Instance.RemoveSelectUnits();
                    ShootingService.Instance.CacheStageClear();
                    await ShootingService.Instance.LoadGameData();
                    await model.Loader.Load(SceneFlag.Shooting);
                })
                .AddTo(Disposables);

            // No delay here: the dialog is built straight after the click effect.
            totalScoreRewardButton.OnClickAsObservable()
                .Do(_ => {
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    totalScoreRewardButton.gameObject.SetActive(false);
                    totalScoreRewardButtonTap.SetActive(true);
                    SetShootingTitleAreaButtonInteractable(false);
                })
                .Subscribe(async _ =>
                {
					// NonAnimationBlock stays true while the reward dialog loads and is shown, and
					// is cleared after it closes.
					model.View.NonAnimationBlock = true;

                    if (_shootingTotalScoreRewardDialog == null)
					{
						// Created under this layer's transform. The reward list is loaded before
						// Initialize because the panel's Initialize reads it back from
						// ShootingService.
						var shootingTotalScoreRewardDialog = Instantiate(totalScoreRewardDialogPrefab, transform);
                        // 報酬のロード
                        await ShootingService.Instance.LoadRewardList();
                        // 総合スコアのロード
                        var totalScore = await ShootingService.Instance.GetTotalScore();
						// 初期化
						shootingTotalScoreRewardDialog.Initialize(model, totalScore);    
						// 表示開始
						await StartCoroutine(shootingTotalScoreRewardDialog.Show(model));
                        // The button visuals and lock are restored only after the dialog's Show
                        // coroutine completes.
                        totalScoreRewardButton.gameObject.SetActive(true);
                        totalScoreRewardButtonTap.SetActive(false);
                        SetShootingTitleAreaButtonInteractable(true);
                    }
					
					model.View.NonAnimationBlock = false;
                })
                .AddTo(Disposables);

            // A shorter 0.2 second delay lets the tap image show briefly. The button look is
            // restored before the how-to-play dialog opens, while the lock stays until the dialog
            // finishes.
            playGuideButton.OnClickAsObservable()
                .Do(_ => {
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    playGuideButton.gameObject.SetActive(false);
                    playGuideButtonTap.SetActive(true);
                    SetShootingTitleAreaButtonInteractable(false);
                })
                .Delay(TimeSpan.FromSeconds(0.2f))
                .Subscribe(async _ => {
                    playGuideButton.gameObject.SetActive(true);
                    playGuideButtonTap.SetActive(false);
                    _shootingHowToPlayDialog.Initialize(model);
                    await StartCoroutine(_shootingHowToPlayDialog.Show(model));
                    SetShootingTitleAreaButtonInteractable(true);
                })
                .AddTo(Disposables);
            
            // Leaves for the Home scene after the same one-second delay, without touching
            // ShootingService state.
            geminiSeedButton.OnClickAsObservable()
                .Do(_ =>
                {
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    AudioManager.Instance.StopBgm();
                    SetShootingTitleAreaButtonInteractable(false);
                })
                .Delay(TimeSpan.FromSeconds(1))
                .Subscribe(async _ =>
                {
                    await model.Loader.Load(SceneFlag.Home);
                })
                .AddTo(Disposables);

            // optionButton is not among the buttons the lock disables, so the option dialog can
            // open while a transition is pending.
            optionButton.OnClick(_ =>
            {
                model.View.ShowDialog(new OptionDialogArgs { });
            });
        }

        /// <summary>
        /// Locks or unlocks the five title buttons together, so a second click cannot start another
        /// transition while one is pending. hideButton and optionButton are left as they are.
        /// </summary>
        void SetShootingTitleAreaButtonInteractable(bool isInteractive)
        {
            nomalShootingButton.interactable = isInteractive;
            hardShootingButton.interactable = isInteractive;
            totalScoreRewardButton.interactable = isInteractive;
            playGuideButton.interactable = isInteractive;
            geminiSeedButton.interactable = isInteractive;
        }

        /// <summary>
        /// Shows each of the four buttons that have tap images and hides those images. Interactable
        /// state is not changed here.
        /// </summary>
        void ShootingButtonInitialize()
        {
            nomalShootingButton.gameObject.SetActive(true);
            nomalShootingButtonTap.SetActive(false);
            hardShootingButton.gameObject.SetActive(true);
            hardShootingButtonTap.SetActive(false);
            totalScoreRewardButton.gameObject.SetActive(true);
            totalScoreRewardButtonTap.SetActive(false);
            playGuideButton.gameObject.SetActive(true);
            playGuideButtonTap.SetActive(false);
        }


        /// <summary>
        /// No work on entering or leaving the page or layer; each hook returns an already completed
        /// task.
        /// </summary>
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }


        protected override Task OnLeavePage()
		{
			return Task.CompletedTask;
		}

		protected override Task OnEnterViewLayer(bool isFirstEnter)
		{
			return Task.CompletedTask;
		}

		protected override Task OnLeaveViewLayer()
		{
			return Task.CompletedTask;
		}


        readonly DateTime SHOOTING_START_AT = DateTime.Parse("2021/04/01 00:00:00");
        readonly DateTime SHOOTING_END_AT = DateTime.Parse("2021/04/08 11:00:00");
    }
}

/*
 * Drives the title scene. Preload picks the background, start-button sprite and BGM from the title
 * resource, and Bind wires the option, cache-clear, download and screen-tap buttons. A tap plays a
 * sound, locks the buttons and switches animations; one second later it either starts the tutorial
 * path or loads the Home scene. On a first boot, meaning tutorial step 1 is next, the BGM waits
 * for a volume dialog shown after loading completes, and the tutorial path plays a movie through
 * the _playMovie subject observed in Start, built with the SceneModel saved in Bind.
 */
using System;
using System.Threading.Tasks;
using Gemini.PanelMission;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.Scenario;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Title
{
    /// <summary>
    ///   DefaultBinderを継承したシーンクラス
    ///   シーンシステムからライフサイクル通知を受け取れます
    /// </summary>
    public class TitleLayerBind : DefaultBinder, IScenePreloader
    {
        /// <summary>
        /// Lets ShowTutorial request the movie from an async continuation. The subscription in
        /// Start moves the work to the main thread before the player is created.
        /// </summary>
        private readonly Subject<Unit> _playMovie = new Subject<Unit>();

        [SerializeField] private GameObject _commonTitleArea;
        [SerializeField] private Image background;
        [SerializeField] private Image startButtonImage;
        [SerializeField] private Image startButtonImageOnTap;
        [SerializeField] public GameObject titleTextAnimation;
        [SerializeField] public GameObject titleTapAnimation;
        [SerializeField] private Button screenButton;
        [SerializeField] private Button optionButton;
        [SerializeField] private Button cacheClearButton;
        [SerializeField] private Button downloadButton;
        [SerializeField] private Button previewButton;
        [SerializeField] private Text revision;
        [SerializeField] private Toggle fullScreenToggle;

        [SerializeField] private Sprite defaultBg;
        [SerializeField] private Sprite defaultBgR18;

        /// <summary>
        /// Set in Bind and read when _playMovie fires, which only happens after a tap that Bind
        /// wired.
        /// </summary>
        private SceneModel _model;

        private const string ScreenButtonAudioClip = "se_558";

        private void Start()
        {
            _playMovie
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    new MoviePlayerPlatformSwitcher(_model).PlayMovie();
                })
                .AddTo(this);
        }

        public override void Bind(SceneModel model)
        {
            _model = model;
            revision.text = VersionUtil.GetVersionDisplayText();
            titleTextAnimation.gameObject.SetActive(true);
            titleTapAnimation.gameObject.SetActive(false);
            
            fullScreenToggle.gameObject.SetActive(false);

            // Loaded here so the same clip key can be played at once when the screen is tapped.
            AudioManager.Instance.LoadSystemSe(ScreenButtonAudioClip);

            //オプションボタンクリック時
            optionButton.OnClick(_ =>
            {
                model.View.ShowDialog(new OptionDialogArgs());
            });

            //画面タップ時
            screenButton
                .OnClickAsObservable()
                .Do(_ =>
                {
                    // Runs on each click before the delay. Disabling both buttons stops a second
                    // tap or the option dialog from starting during the one-second wait.
                    AudioManager.Instance.PlaySe(ScreenButtonAudioClip);
                    AudioManager.Instance.StopBgm();
                    screenButton.interactable = false;
                    optionButton.interactable = false;
                    titleTextAnimation.gameObject.SetActive(false);
                    titleTapAnimation.gameObject.SetActive(true);
                })
                .Delay(TimeSpan.FromSeconds(1.0f))
                .Subscribe(async _ =>
                {
                    // Runs after the one-second delay, which gives the tap sound and tap animation
                    // time to play before the scene changes.
                    TitleService.Instance.TitleClick();
                    // With the tutorial active, the player goes through ShowTutorial, which may
                    // load Home itself; otherwise Home loads directly.
                    if(TutorialInfo.Instance.IsTutorialActive())
                    { 
                        await ShowTutorial(model);
                    }
                    else
                    {
                        await model.Loader.Load(SceneFlag.Home);
                    }
                })
                .AddTo(Disposables);

            //キャッシュクリアボタン
            downloadButton.gameObject.SetActive(false);
            cacheClearButton.gameObject.SetActive(true);
            cacheClearButton.OnClick(_ =>
            {
                ShowCacheClearDialog(model);
            });
            
            // Overrides the earlier hide, so the download button shows only when this is not a
            // first boot.
            downloadButton.gameObject.SetActive(!IsFirstBoot);
            
            // オプションで「全データDL」操作へ
            downloadButton.OnClick(_ =>
            {
                var args = new OptionDialogArgs();
                args.orderTab = 3;
                model.View.ShowDialog(args);
            });

            previewButton.gameObject.SetActive(false);
        }

        public async Task Preload(SceneModel model)
        {
            //リソース取得
            var resource = TitleService.Instance.GetTitleResource();

            //背景取得
            if (string.IsNullOrEmpty(resource.BackgroundResourceId))
            {
                // With no background id on the resource, the background falls back to a serialized
                // sprite chosen by the R18 flag.
                background.sprite = EnvironmentConfig.IsR18 ? defaultBgR18 : defaultBg;
            }
            else
            {
                background.sprite = await BackgroundImageSetting.CreateInstance(resource.BackgroundResourceId).Load();
            }
            // The aspect is the texture's width over its height. For example, 1920 by 1080 passes
            // about 1.78.
            background.rectTransform.StretchToParentPreserveAspect(
               (float)background.sprite.texture.width / (float)background.sprite.texture.height);

            //ボタン画像取得
            if (!string.IsNullOrEmpty(resource.StartButtonResourceId))
            {
                var sprite = await LoadTitleResourceSpriteAsync(resource.StartButtonResourceId);
                startButtonImage.sprite = sprite;
                startButtonImageOnTap.sprite = sprite;
            }
            // Runs even without a start button id, so the serialized sprites are also set to their
            // native size.
            startButtonImage.SetNativeSize();
            startButtonImageOnTap.SetNativeSize();

            // BGMの取得
            var bgmSetting = BgmSetting.CreateInstance(resource.BgmResourceId);

            //初回起動時かどうか？
            if (IsFirstBoot)
            {
                //音量確認ダイアログ表示
                ShowVolumeConfirmDialog(model, bgmSetting);
            }
            else
            {
                // When this is not a first boot, the BGM starts right away. On a first boot it
                // starts only if the player picks ON in the volume dialog.
                bgmSetting.Play();
            }
        }

        public void Dispose()
        {
        }

        private bool IsFirstBoot
        {
            // Read by Bind for the download button and by Preload for the volume dialog.
            get
            {
                //チュートリアルが有効で、ひとつめのチュートリアルの場合
                return TutorialInfo.Instance.IsTutorialActive() && TutorialInfo.Instance.GetNextTutorial().StepNumber == 1;
            }
        }

        /// <summary>
        /// タイトル画面用スプライト読み込み
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        private async Task<Sprite> LoadTitleResourceSpriteAsync(string resourceId)
        {
            //タイトルリソース
            var bundlePath = "image/title/" + resourceId + ".ab";
            // For resource id "abc", this loads asset "assets/image/title/abc" from bundle
            // "image/title/abc.ab".
            var assetPath = "assets/image/title/" + resourceId;
            //画像読み込み
            return await ImageManager.Instance.LoadFromAssetBundle<Sprite>(bundlePath, assetPath);
        }

        /// <summary>
        /// 初回起動用音量設定確認ダイアログ表示
        /// </summary>
        /// <param name="model"></param>
        /// <param name="bgmSetting"></param>
        private void ShowVolumeConfirmDialog(SceneModel model, BgmSetting bgmSetting)
        {
            // The dialog is shown only once scene loading has completed, and the subscription is
            // disposed with Disposables.
            model.Loader.OnLoadCompleted
            .Subscribe(_ =>
            {
                model.View.ShowConfirmDialog(
                    "音量設定",
                    "このゲームはBGMと音声が再生されます。\n音量をONにした状態でゲームを開始してもよろしいですか？\n\n※この設定はゲーム開始後、オプションでいつでも変更が可能です",
                    async () =>
                    {
                        // Both callbacks are async lambdas, so failures are caught here and sent
                        // to ExceptionHandler. ON unmutes, saves, then plays the BGM; OFF mutes
                        // and saves without starting it.
                        try
                        {
                            await MuteVolumeAsync(false);
                            bgmSetting.Play();
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Instance.Handle(ex);
                        }
                    },
                    async () =>
                    {
                        try
                        {
                            await MuteVolumeAsync(true);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Instance.Handle(ex);
                        }
                    },
                    "ON", 
                    "OFF",
                    true,
                    770);
            })
            .AddTo(Disposables);
        }

        /// <summary>
        /// ミュート設定
        /// </summary>
        /// <param name="mute"></param>
        private async Task MuteVolumeAsync(bool mute)
        {
            // The mute flag is applied to both sound and voice volumes before the save is awaited,
            // so the change takes effect even while the save is pending.
            OptionService.Instance.OptionData.MasterMute = mute;
            AudioManager.Instance.SetVolume(OptionService.Instance.OptionData);
            VoiceManager.Instance.SetVolume(OptionService.Instance.OptionData);
            await OptionService.Instance.Save();
        }

        /// <summary>
        /// チュートリアル
        /// </summary>
        private async Task ShowTutorial(SceneModel model)
        {
            //チュートリアルが導入前シナリオならそのまま返す
            if (TutorialInfo.Instance.GetNextTutorial().StepNumber < 2)
            { 
                // Steps below 2 only emit on _playMovie and return, so Home is not loaded here.
                // The awaited task is already complete.
                _playMovie.OnNext(Unit.Default);
                await Task.CompletedTask;
            }
            else
            { 
                // The blocker stays up while Home loads and the tutorial scenario plays over it,
                // then it is hidden. Both movie hooks do nothing.
                ScenarioPlayerManager.Instance.VisibleBlocker(isShowShadow: false);

                // ホームシーンまで読み込み
                await model.Loader.Load(SceneFlag.Home);

                // ホームシーンの上にチュートリアルシナリオを実行
                await ScenarioPlayerManager.Instance.PlayTutorial(
                    runBeforeTutorialMovie: async () => { await Task.CompletedTask; },
                    runAfterTutorialMovie: async () => { await Task.CompletedTask; });

                ScenarioPlayerManager.Instance.HideBlocker(isHideShadow: false);
            }
        }

        /// <summary>
        /// キャッシュクリアダイアログを表示
        /// </summary>
        /// <param name="model"></param>
        private void ShowCacheClearDialog(SceneModel model)
        {
            var messageText = "キャッシュクリアをすると、動作が軽くなることがあります。\n今までにプレイしていたユーザーデータは削除されません。\n\nキャッシュクリア後は再度ゲームデータのダウンロードを行うので、\n通信状況によっては、時間がかかる場合がございます。\n\nキャッシュクリアをしてもよろしいですか？";
            model.View.ShowConfirmDialog("キャッシュクリア", messageText, () =>
            {
                // Runs synchronously on confirm, and its result picks the success or failure
                // message.
                if (ClearCache())
                {
                    model.View.ShowMessageDialog("キャッシュクリア成功", "キャッシュクリアに成功しました", () => { });
                }
                else
                {
                    model.View.ShowMessageDialog("キャッシュクリア失敗", "キャッシュクリアに失敗しました" + "\n" + "もう一度お試しください", () => { });
                }
            }, () => { }, "開始", "キャンセル", true, 800);
        }

        /// <summary>
        /// アプリ上に保存されているキャッシュを削除する
        /// </summary>
        private bool ClearCache()
        {
            try
            {
                // If Unity's cache cannot be cleared, the app directories are left untouched and
                // failure is reported.
                if (!Caching.ClearCache())
                {
                    return false;
                }

                // /var/mobile/Containers/Data/Application/<UUID>/Documents/文書と
                // /Library/Caches/キャッシュファイルを削除
                // The first error thrown while deleting stops the remaining deletes and makes the
                // whole clear report failure.
                ClearDirectory(Application.temporaryCachePath);
                ClearDirectory(Application.persistentDataPath);

                // AssetBundleLoaderを初期化( キャッシュを開放する )
                InitAssetBundleLoaderAsync();

                // InitAssetBundleLoaderAsync is async void, so true is returned without waiting
                // for the loader to finish, and its errors do not reach this catch.
                return true;
            }
            catch (Exception e)
            {
                // A missing directory or a file that cannot be deleted ends up here and is logged;
                // any files already removed stay removed.
                GeLogger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ディレクトリ内のファイルを削除
        /// pathにはファイル名まで含めてはいけない。ディレクトリまで記載すること
        /// </summary>
        /// <param name="path">ディレクトリのパス</param>
        private void ClearDirectory(string path)
        {
            // Deletes the top-level files first, then each subdirectory recursively; the directory
            // itself is kept.
            var dir = new System.IO.DirectoryInfo(path);
            foreach (var fi in dir.GetFiles()) { fi.Delete(); }
            foreach (var di in dir.GetDirectories()) { di.Delete(true); }
        }

        /// <summary>
        /// AssetBundleLoader初期化
        /// </summary>
        public async void InitAssetBundleLoaderAsync()
        {
            // Being async void, it can be called from the synchronous ClearCache but cannot be
            // awaited.
            await AssetBundleLoader.Instance.Initialize();
        }
    }
}

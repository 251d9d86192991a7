using TORVATRA.Unity;
using Gemini.Android;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Unity.Component;
using GeServerAgent.Unity.Injector;
using GeServerAgent.Utility;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini.Bootstrap
{
    /// <summary>
    /// アプリケーションスタート時の初期化を実施するクラスです。
    /// </summary>
    [Prefab("GameInitializer", true)]
    public class GameInitializer : SingletonMonoBehaviour<GameInitializer>
    {
        /// <summary>
        /// シナリオエディターのマネージャー初期化処理
        /// </summary>
        private void InitializeScenarioEditorManagers()
        {
        }

        /// <summary>
        /// シナリオエディターのインジェクト処理
        /// </summary>
        public void InjectScenarioEditor()
        {
        }

        /// <summary>
        /// シーン移動後にもう一度Awakeが呼ばれるため、初期化処理はStartで行う
        /// </summary>
        public async Task Initialize(SceneModel model)
        {
            if (IsInitialized)
                return;

            // モバイルゲームなので30FPSは漏らさないように
            Application.targetFrameRate = 30;

            var apiTaskDelegate = new ApiTaskDelegate
            {
                OnServerAccessStart = (doesPreferToRunInBackground) =>
                {
                    // 背景で動作する場合はBlockしない
                    if (doesPreferToRunInBackground)
                        return;

                    if (model != null)
                        model.View.Block = true;
                },
                OnServerAccessEnd = (doesPreferToRunInBackground) =>
                {
                    // 背景で動作する場合はBlockしない
                    if (doesPreferToRunInBackground)
                        return;

                    if (model != null)
                        model.View.Block = false;
                },

                OnUnderMaintenance = (error) => ExceptionHandler.Instance.Handle(error),

                OnClientUpdateRequired = (error) =>
                {
                },

                OnPlayerAccountAccessDenied = (error) =>
                {

                },


                OnNetworkError = (error) =>
                {

                },

                OnNetworkTimeout = (error) =>
                {

                },
                OnMaxRetryCountOver = (error) =>
                {

                },

                OnInvalidPlayerToken = (error) =>
                {

                },

                OnUnknownError = (error) =>
                {

                },
            };

            // プレイヤーの情報を更新した通知をViewClass通知する処理を刺し込む
            PlayerDataWatcher.OnPlayerCoreDataUpdated = () =>
            {
                model?.View.InvokePlayerCoreDataUpdated();
            };


            // 初回起動時にのみ動く処理を置いている。サーバからマスターデータをダウンロード
            await ServerProvider.Initialize(false, apiTaskDelegate);

            model.View.SetLoadingMessage("Initializing game..");

            // パッチファイルのダウンロードに必要な空き容量が足りない場合は処理を中断する
            var batchDownloader = SingletonMonoBehaviour<Assets.Scripts.Library.Resource.BatchDownloadForAndroid>.Instance;
            if (batchDownloader.AvailableStorageMB < 100)
            {
                model.View.ShowExceptionDialog("エラー", "端末の空き容量が不足しています。\r\n １００ＭＢの空き容量を用意してから再度お試しください。", null, null);
                return;
            }

            var playerDataService = PlayerDataService.Instance;

            // BAN判定
            if (playerDataService.IsBanned())
            {
                model.View.ShowExceptionDialog("エラー", "\nアカウント停止中です。", null, null);
                return;
            }

            // 利用停止中ステータス確認
            var appUsageStatus = playerDataService.GetPlayerAppUsageStatus();
            if ((appUsageStatus == AppUsageStatus.UsageSuspended || appUsageStatus == AppUsageStatus.UsageConfiguredSuspended))
            {
                model.View.ShowExceptionDialog("エラー", "\nアプリケーションの利用を停止しているアカウントです。", null, null);
                return;
            }


            InitializeManagers();

            model.View.Block = true;
            model?.View.SetLoadingMessage("Initializing game...");

            // AssetBundleLoaderを初期化する前処理として、サーバからバンドルファイル情報をロードしておく必要がある。
            await AssetBundleLoader.Instance.Initialize();

            model?.View.SetLoadingMessage("Initializing game.");

            await AudioManager.Instance.Initialize();
            await VoiceManager.Instance.Initialize();
            WindowResizeManager.Instance.Initialize();

            model.View.SetLoadingMessage("Initializing game..");

            // サーバから各種情報を読み込む
            model.View.SetLoadingMessage("Loading scene...");
            foreach (var unitCode in GameConfig.Data.LoadingUnitIds)
            {
                await UnitStandImageSetting.CreateInstance(unitCode, 0).Preload();
            }

            model.View.SetLoadingMessage("Loading sounds.");

            model.View.SetLoadingMessage("Loading sounds..");

            model.View.SetLoadingMessage("Loading sounds...");
            await SpriteAtlasCache.Instance.Initialize();

            model.View.SetLoadingMessage("Loading graphic.");
            // スキル・アビリティ等のパーティクル系アセットをロードしておく
            await ParticleSystemManager.Instance.LoadCommonParticleSystems();
            // 各アイドルユニットのAbilityFadeTime情報を読み込んでおく。
            UnitAbilityFadeTimeManager.Instance.Initialise(model);

            model.View.Block = false;

            // ストレスを軽減させる
            if (EventSystem.current != null)
            {
                var dpi = EventSystem.current.pixelDragThreshold;
                EventSystem.current.pixelDragThreshold = Mathf.Max(dpi, (int)(dpi * (Screen.dpi / 160)));
            }

            IsInitialized = true;
        }

        private void Awake()
        {
            SdkPlugin.Initialize();
        }

        #region 初期化用関数

        /// <summary>
        /// 初期化処理の時だけ呼び出されるスクリプトのマネージャー群
        /// </summary>
        private void InitializeManagers()
        {
            // AssetBundleやPatchマネージャーの初期化(移行予定のImagManager。シーンの初期化マネージャーに引っかかったので)
            Gemini.Resource.ImageManager.Instance.Bind();
            // json保存用のマネージャーの初期化を行います。(ScenarioエディターのGeminiシーンから実行するために必要な初期化)
            Gemini.Resource.ScenarioJsonManager.Instance.Bind();

            // キャラのアニメーションを切り変えるマネージャーの初期化
            Gemini.Resource.UnitEmoteType2Manager.Instance.Bind();
            // クエストマップのアニメーションを管理するマネージャーの初期化
            Gemini.Resource.QuestMapAnimationManager.Instance.Bind();
            SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.Initialize();
        }

        #endregion

        /// <inheritdoc />
        private void Start()
        {
            // メインスレッドの処理待ちコンテナを初期化
            MainThreadContext.Instance.Initialize();
            // AssemblyCSharpでは利用できない、Ge*Libraryの共通処理の設定
            GePoster.Instance.SetContext();
        }

        /// <summary>
        /// シナリオエディターの初期化処理
        /// </summary>
        public async Task InitializedScenarioEditor()
        {
        }

        /// <summary>
        /// マネージャーなどを全て初期化済みかどうか
        /// </summary>
        public bool IsInitialized { get; private set; }


        /// <summary>
        /// GameInitializerをインジェクトしたかどうか
        /// </summary>
        public bool IsInjected { get; private set; }

        public void Inject()
        {
            if (IsInjected)
                return;

            // デジタルパワポを作成する際に各UIによってはデジタルパワポのクリップがかかってしまい見切れてしまう現象がある対応。
            Shader.EnableKeyword("UNITY_UI_CLIP_RECT");

            // クライアント種別と接続環境の設定
            EnvironmentConfig.SetCurrentClientType(ClientType.WebGL);
            EnvironmentConfig.Instance.SelectEnvironment(EnvironmentConfig.Environment.Production);

            // バージョン情報初期化処理
            VersionUtil.Initialize(null);

            // 解凍初期化処理
            GeZip.Initialize();


            // Taskインジェクタ初期化
            TaskInjector.Inject();

            // Logインジェクタ初期化
            LogInjector.Inject();

            // Fileインジェクタ初期化
            FileInjector.Inject();

            // Downloaderインジェクタ初期化
            DownloaderInjector.Inject();


            AndroidAPI.GetMyProfile();

#if (UNITY_WEBGL || UNITY_WEBPLAYER) && !UNITY_EDITOR
            DateTimeUtil.IsWebgl = true;
#endif

            // ExternalInterfaceに接続する
            ExternalInterfaceInjector.Inject();

            // Jsonインジェクタ初期化
            JsonInjector.Inject();

            // WebRequestインジェクタ初期化
            WebRequestInjector.Inject();

            Input.multiTouchEnabled = false;
            IsInjected = true;
        }
    }
}

/*
 * A full-screen movie dialog that downloads a video file, caches it on disk and plays it through a
 * VideoPlayer into a RawImage. ShowDialog only deploys the dialog and passes it with the args to a
 * callback; playback starts when PlayMovie is called. PlayMovie stores the args and hooks the
 * player events, then sets up two one-shot subjects. _onShown runs the download, which reports
 * progress on the loading screen and saves the file under the temporary cache path, then fires
 * _playMovie. _playMovie points the player at the cached file and prepares it, and
 * PrepareCompleted starts playback. The movie ends at the loop point or through a confirmed skip,
 * and both run OnMovieEnd and then Hide. Hiding deletes the cached file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Gemini
{
    /// <summary>
    /// _args is only set in PlayMovie, so hide, skip and the video callbacks all rely on PlayMovie
    /// having run first.
    /// </summary>
    public class MoviePlayerDialog : DialogComponentBase<MoviePlayerDialog.DialogArgs>
    {
        /// <summary>
        /// ダイアログの引数を定義するクラス.
        /// </summary>
        public class DialogArgs
        {
            /// <summary>
            /// URL.
            /// </summary>
            public string Url { get; set; }
            
            /// <summary>
            /// ムービー開始直前に呼び出すイベント.
            /// </summary>
            public Action OnMovieStart { get; private set; }
            
            /// <summary>
            /// ムービーが終了した時に呼び出すイベント.
            /// </summary>
            public Action OnMovieEnd { get; private set; }

            /// <summary>
            /// Movieダイアログを表示する場合の引数.
            /// </summary>
            /// <param name="onMovieStart">ムービー開始直前に呼び出す一時イベント.</param>
            /// <param name="onMovieEnd">ムービー終了時に呼び出すイベント.</param>
            /// <param name="url">URL.</param>
            public DialogArgs(Action onMovieStart, Action onMovieEnd, string url = null)
            {
                // The URL keeps a public setter because PlayMovie replaces an empty one with the
                // default CDN movie path.
                this.Url = url;
                this.OnMovieStart = onMovieStart;
                this.OnMovieEnd = onMovieEnd;
            }
        }
        [SerializeField] private UnityEngine.Video.VideoPlayer videoPlayer;
        [SerializeField] private RawImage screenImage;
        [SerializeField] private AudioSource audioSource;
        private DialogArgs _args;
        /// <summary>
        /// Last time reported by a clock resync; it is only read to add context to error logs.
        /// </summary>
        private double _videoSeconds;

        //表示した時に呼び出すSubject
        private Subject<Unit> _onShown = new Subject<Unit>();
        
        //ムービーを再生する時に呼び出すSubject
        private Subject<Unit> _playMovie = new Subject<Unit>();

        [SerializeField]
        private Button skipDialogButton;
        /// <summary>
        /// No dimmer button is placed and dimmer clicks do nothing, so a tap outside the video
        /// cannot close it; skipping goes through OnClickVisibleSkipDialog instead.
        /// </summary>
        protected override bool IsDeployDimmerButton => false;
        protected override Action onDimmerClick => OnEmpty;

        /// <summary>
        /// ダイアログを配置する.
        /// </summary>
        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer, Action<MoviePlayerDialog, DialogArgs> callBackDialog)
        {
            // Deploys only; the callback is expected to call PlayMovie with the args it is given.
            var dialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployMoviePlayerDialog(deployer);

            callBackDialog?.Invoke(dialog, args);
        }

        private void OnEmpty() {}

        /// <summary>
        /// ムービーダイアログの表示管理用フラグ.
        /// (動画によっては再生中に別ページに遷移できるため).
        /// </summary>
        private bool isVisible = false;

        /// <summary>
        /// ボタンを押したか判定し、動画処理を実行する.
        /// </summary>
        public void OnClickVisibleSkipDialog() { _onDimmerClick();}
        
        private void _onDimmerClick()
        {
            // isVisible is true while the skip confirmation is open, so repeated presses do not
            // stack more confirm dialogs.
            if (isVisible) return;

            isVisible = true;
            // The movie is paused while the user decides, and the scenario UI camera is enabled so
            // the confirm dialog is drawn over the video.
            videoPlayer.Pause();
            SceneModel.Camera.ScenarioUiCamera.enabled = true;
            SceneModel.View.ShowConfirmDialog("確認", "ムービーをスキップします。\nよろしいですか？", () =>
            {
                SceneModel.Camera.ScenarioUiCamera.enabled = false;
                isVisible = false;
                // On OK the video stops, the end callback runs and the dialog hides, the same
                // ending as a natural finish.
                videoPlayer.Stop();
                _args.OnMovieEnd();
                Hide();
            }, () =>
            {
                SceneModel.Camera.ScenarioUiCamera.enabled = false;
                isVisible = false;
                // On cancel the camera is switched back off and playback resumes from where it was
                // paused.
                videoPlayer.Play();
            });
        }
        
        private async Task OnShown()
        {
            // Webからビデオをダウンロードする
            SceneModel.View.ShowLoadingScreen();
            // Progress is reset to 0 before the request starts, so the bar does not begin at a
            // stale value.
            SceneModel.View.SetLoadingProgress(0);

            // The using block disposes the request once the data has been written to the cache.
            using(var www = UnityEngine.Networking.UnityWebRequest.Get(_args.Url))
            {
                var operation = www.SendWebRequest();

                //ダウンロードの進捗に合わせてローディング画面の表示を変更する
                await new WaitUntil(() =>
                {
                    www.GetResponseHeader("Content-Length");
                    
                    SceneModel.View.SetLoadingProgress(operation.progress);

                    // The wait ends when the request is done or progress reaches 1, whichever the
                    // polling sees first.
                    return operation.isDone || 1 <= operation.progress;
                });

                // 通信が失敗していたら終了する
                if (www.isNetworkError || www.isHttpError)
                {
                    // Network and HTTP errors end the dialog here. Any other outcome takes the save
                    // branch.
                    GeLogger.Warning("can not download from:" + _args.Url);
                    SceneModel.View.HideLoadingScreen();
                    // A failed download still runs the end callback, so the caller continues as if
                    // the movie had finished.
                    _args.OnMovieEnd();
                    Hide();
                    return;
                }
                else
                {
                    // ダウンロードしたビデオファイルをキャッシュに保存する
                    SaveDataCache(www.downloadHandler.data, _args.Url);
                }
            }

            // Fired only after the file has been saved, since the _playMovie handler reads the
            // video from the cache path.
            _playMovie.OnNext(Unit.Default);
            
            await Task.CompletedTask;
        }

        protected override Task OnDialogDeploy()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 動画が終了した時に呼ばれる処理.
        /// </summary>
        private void VideoPlayer_loopPointReached(VideoPlayer source)
        {
            // Runs when the player reaches the end of the clip; this is the normal ending.
            _args.OnMovieEnd();
            Hide();
        }
        
        /// <summary>
        /// 動画のシーク時に呼ばれる処理.
        /// </summary>
        private void VideoPlayer_seekCompleted(VideoPlayer source)
        {
            
        }

        protected override void OnDialogUndeploy()
        {
            // Unhooks the seek and end handlers added in PlayMovie and releases the render texture
            // from the player.
            videoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
            videoPlayer.loopPointReached -= VideoPlayer_loopPointReached;
            videoPlayer.targetTexture = null;
        }

        /// <summary>
        /// 動画を再生する.
        /// </summary>
        public void PlayMovie(DialogArgs args)
        {
            // The dialog is shown in the page dialog layer and activated before any playback
            // setup.
            SingletonMonoBehaviour<DialogPrefabCache>.Instance.GetPageDialogViewLayer().Show(this);
            this.gameObject.SetActive(true);
        
            _args = args;
            
            // URLが設定されていない場合はデフォのURLを設定
            if(string.IsNullOrEmpty(_args.Url)){
                // The default URL is built from the CDN root whenever the caller gave none or an
                // empty string.
                _args.Url = Config.AssetBundleConfig.GetCdnRoot() + "/public/movie_assets/pv_test.mp4";
            }

            // Any loading screen already up is hidden here; OnShown then shows its own one for the
            // download progress.
            if (0 < SceneModel.View.LoadingCount)
            {
                SceneModel.View.HideLoadingScreen();
            }
            
            //シークした時の挙動
            videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            //動画終了した時の挙動
            videoPlayer.loopPointReached += VideoPlayer_loopPointReached;

            videoPlayer.targetCamera = SceneModel.Camera.Ui;
            videoPlayer.prepareCompleted += PrepareCompleted;
            videoPlayer.errorReceived += ErrorReceived;
            videoPlayer.clockResyncOccurred += ClockResyncOccurred;
            //ムービー開始
            _playMovie.ObserveOnMainThread().First().Subscribe(_ => {
                // urlをvideoPlayerにセットして
                string url = GetCachePath(_args.Url) ?? "";
                // The player reads the local cached file written by SaveDataCache, not the remote
                // URL.
                videoPlayer.url = url;

                // renderTextureを作って
                var renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
                // A new render texture sized to the current screen, with a 24-bit depth buffer, is
                // shared by the player and screenImage so the frames appear in the UI.
                videoPlayer.targetTexture = renderTexture;

                // renderTextureをrowImageのtextureに設定する
                screenImage.texture = renderTexture;

                // Preparation is asynchronous; playback only starts in PrepareCompleted.
                videoPlayer.Prepare();

            }).AddTo(this);
            //ムービー前処理
            _onShown.ObserveOnMainThread().First().Subscribe(async _ => {
                // Because the subscription goes through ObserveOnMainThread, the download starts
                // on the main thread, and First makes it run only once per subscription.
                await OnShown();
            }).AddTo(this);

            // The start callback runs before the download is triggered.
            _args.OnMovieStart?.Invoke();

            // Both subscriptions are already in place when this fires, so the single emission
            // reaches the download handler, and that handler later fires _playMovie for the
            // playback handler.
            _onShown.OnNext(Unit.Default);
        }
        
        /// <summary>
        /// 動画コントローラーが一時停止・再開した時に呼ばれる処理.
        /// </summary>
        private void ClockResyncOccurred(VideoPlayer player, double seconds)
        {
            // Stores the time the player reports on a clock resync, so an error log can say where
            // playback was.
            _videoSeconds = seconds;
        }
        
        /// <summary>
        /// エラー時にログを出力する.
        /// </summary>
        private void ErrorReceived(VideoPlayer player, string message)
        {
            GeLogger.Error($"[MoviePlayer] Error : {message} [Seconds] => {_videoSeconds}");
        }

        /// <summary>
        /// 動画コントローラーのリソース準備が完了した時に呼ばれるイベント.
        /// </summary>
        private void PrepareCompleted(VideoPlayer source)
        {
            // BGM is stopped and the movie's audio source takes the current BGM volume, so the
            // movie plays at the user's music level.
            SingletonMonoBehaviour<AudioManager>.Instance.StopBgm(0.5f);
            audioSource.volume = SingletonMonoBehaviour<AudioManager>.Instance.BgmVolume;
            videoPlayer.Play();
  
            // The progress bar is set to full before the loading screen is hidden.
            SceneModel.View.SetLoadingProgress(1.0f);
            SceneModel.View.HideLoadingScreen();

            // The handler removes itself, so each subscription starts playback once.
            videoPlayer.prepareCompleted -= PrepareCompleted;
        }

        protected override void OnDialogShow(DialogArgs args)
        { }

        protected override void OnDialogHide()
        {
            // Deletes the cached video file for the current URL whenever the dialog hides.
            RemoveDataCache(_args.Url);
        }
        
        /// <summary>
        /// ビデオデータをキャッシュに保存する.
        /// </summary>
        private void SaveDataCache(byte[] bytes, string url)
        {
            // FileMode.Create overwrites any file already at this path, so a repeated download of
            // the same URL replaces the old copy.
            using(var file = new FileStream(GetCachePath(url), FileMode.Create, FileAccess.Write))
            {
                file.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// キャッシュファイルを削除する.
        /// </summary>
        private void RemoveDataCache(string url)
        {
            var path = GetCachePath(url);
            try
            {
                // File.Delete does not throw when the file is absent; other failures, such as a
                // locked file, are logged and not rethrown.
                File.Delete(path);
            }
            catch(Exception e)
            {
                GeLogger.Error(e);
            }
        }

        /// <summary>
        /// キャッシュファイルのパス情報を取得する.
        /// </summary>
        private string GetCachePath(string url)
        {
            // ビデオのURLに含まれる / : などの文字は動画ファイル名に使用できないので置き換える
            var fileName = url.Replace(":", "_").Replace("/", "_");

            return Application.temporaryCachePath + "/" + fileName;
        }
    }
}

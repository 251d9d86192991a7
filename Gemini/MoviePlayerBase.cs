/*
 * Shared base for the platform movie players, holding the scene model they act on. OnLoadHome
 * shows the loading screen and then runs one asynchronous step through a single-emission
 * observable. That step applies the saved volume options and loads the Home scene if it is not
 * already current. It then resets the camera, turns the world background off and plays a pending
 * tutorial, and finally hides the loading screen.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Movie再生の共通クラス.
    /// </summary>
    public class MoviePlayerBase
    {
        /// <summary>
        /// Modelを格納する.
        /// </summary>
        protected SceneModel _model;
        public MoviePlayerBase(SceneModel model)
        {
            this._model = model;
        }

        /// <summary>
        /// ホームを開く処理.
        /// </summary>
        protected void OnLoadHome()
        {
            _model.View.ShowLoadingScreen();
            IDisposable loadStream = null;
            // 最初に1回だけ通る.
            loadStream = Observable.First(Observable.ReturnUnit())
                .Subscribe(async _ =>
                {
                    //ボリュームセット
                    SingletonMonoBehaviour<AudioManager>.Instance.SetVolume(OptionService.Instance.OptionData);
                    SingletonMonoBehaviour<VoiceManager>.Instance.SetVolume(OptionService.Instance.OptionData);

                    loadStream?.Dispose();
                    loadStream = null;
                    // When Home is already the current scene, loading, the camera reset and the
                    // tutorial are all skipped, and only the volume and the loading screen are
                    // handled.
                    if (_model.Loader.CurrentScene != SceneFlag.Home)
                    {
                        await _model.Loader.Load(SceneFlag.Home, true);

                        // Runs only after the awaited load completes, so the reset applies to the
                        // freshly loaded Home scene.
                        _model.Camera.Reset();
                        _model.World.DisplayedBackground(false);
                        //チュートリアル再生
                        if (TutorialInfo.Instance.GetNextTutorial() != null)
                        {
                            // Both callbacks are empty awaits, so the tutorial plays with no extra
                            // work before or after it.
                            await SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.PlayTutorial(async () =>
                            {
                                await Task.CompletedTask;
                            }, async () =>
                            {
                                await Task.CompletedTask;
                            });
                        }
                    }

                    // Reached on both paths, so every ShowLoadingScreen made at the start of this
                    // method is paired with a hide.
                    _model.View.HideLoadingScreen();
                });
        }
    }
}

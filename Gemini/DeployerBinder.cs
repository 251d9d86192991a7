/*
 * Serves as a base for scene binders that other components are deployed into, and that can play a
 * tutorial scenario when a scene is entered. TryPlayTutorial asks TutorialInfo for the next
 * tutorial. When the tutorial's scene type and timing match, it deploys a scenario dialog through
 * the cached prefab factory, shows it, and waits until the scenario ends. The end callback hides
 * the dialog, clears the shared dialog field and advances tutorial progress.
 */
namespace Gemini
{
    using System.Collections.Generic;
    using System;
    using System.Threading.Tasks;

    using UnityEngine;
    using UniRx;

    using GeServerAgent.Model.Entity;
    using GeServerAgent.Model.Entity.Define;
    using GeServerAgent.Utility;
    using Gemini.Resource.Cache;
    using Gemini.Scenario;

    public abstract class DeployerBinder : DefaultBinder, IDeployerComponent
    {
        public List<IDeployableComponent> DeployedComponents { get; set; }
        public SceneModel SceneModel { get; set; }

        /// <summary>
        /// Set while a tutorial scenario dialog is on screen. A non-null value makes further
        /// TryPlayTutorial calls return at once, and the scenario end callback resets it so the
        /// next tutorial can deploy a fresh dialog.
        /// </summary>
        private ScenarioMainDialog _scenarioMainDialog = null;

        public Transform GetTransform()
        {
            return this.transform;
        }

        /// <summary>
        /// 遷移した際に有効なチュートリアルがあるか判定し、あったら再生する処理
        /// </summary>
        /// <param name="expectedUiSceneType"></param>
        /// <param name="expectedTimingType"></param>
        /// <returns></returns>
        protected async Task TryPlayTutorial(UiSceneType expectedUiSceneType, TutorialTimingType? expectedTimingType)
        {
            if (!TutorialInfo.Instance.IsTutorialActive())
            {
                // TutorialInfo側で再生可能かどうか性格に調べるため、ここでは何もしない
                return;
            }

            var tutorial = TutorialInfo.Instance.GetNextTutorial();
            if (tutorial == null)
            {
                GeLogger.Warning($"tutorial is null...");
                return;
            }

            bool playing = false;

            // A scene type mismatch skips playback entirely, so playing stays false and the wait
            // at the end finishes immediately.
            if (expectedUiSceneType == tutorial.UiSceneType)
            {
                // A null expected timing accepts any timing. For example, null with a matching
                // scene type plays the tutorial, while a timing that differs from the tutorial's
                // returns without waiting.
                if ((expectedTimingType != null && (TutorialTimingType)expectedTimingType != tutorial.TimingType) ||
                    _scenarioMainDialog != null)
                {
                    return;
                }

                _scenarioMainDialog = await SingletonMonoBehaviour<ScenarioDialogPrefabCache>.Instance.DeployScenarioMainDialog(this);
                playing = true;
                _scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(true)
                {
                    ScenarioResourceId = tutorial.ScenarioResourceId,
                    IsTutorialFlag = true,
                    IsBackSceneFlag = true,

                    OnScenarioEnd = () =>
                    {
                        _scenarioMainDialog.Hide();
                        _scenarioMainDialog = default;

                        // シナリオを進行
                        TutorialInfo.Instance.ProgressTutorial();

                        // 次のチュートリアル取得
                        TutorialInfo.Instance.GetNextTutorial();

                        // This is cleared only after progress has advanced and the next tutorial
                        // has been requested, so the awaiting caller resumes with tutorial state
                        // already moved on.
                        playing = false;
                    }
                });
            }

            // チュートリアルシナリオ再生終了まで待つ
            await new WaitWhile(() => playing);
        }
    }
}

/*
 * Hosts the shooting scene's option panel and scenario dialogs as an IDeployerComponent. It
 * exposes its own transform as the parent for deployed UI, keeps the SceneModel given to
 * SetSceneModel, and reports the end of a scenario back to ShootingManager. SceneModel must be set
 * before PlayScenarioAsync, which reads its View.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.Scenario;
using UnityEngine;

namespace Gemini
{
    public class ShootingDeployer : MonoBehaviour, IDeployerComponent
    {
        public OptionSoundPanel option;

        /// <summary>
        ///     所属するデプロイユニットモデル
        /// </summary>
        public SceneModel SceneModel { get; set; }

        [SerializeField] public ShootingManager _manager;


        /// <summary>
        ///     格納したScenarioMainDialog
        /// </summary>
        public List<IDeployableComponent> DeployedComponents { get; set; } =
            new List<IDeployableComponent>();

        public Transform GetTransform()
        {
            return gameObject.transform;
        }

        public void SetSceneModel(SceneModel inputSceneModel)
        {
            this.SceneModel = inputSceneModel;
        }

        public async Task SetOption()
        {
            await option.OnDeploy(this,
                new LayoutOption
                    {MarginLeft = 145, Width = 842, Height = 485, UseCenterAnchor = true});
        }

        /// <summary>
        /// The returned task completes once the dialog is shown, not when the scenario ends; the
        /// end is reported through FinishScenario with the same beforeScenario flag.
        /// </summary>
        public async Task PlayScenarioAsync(string scenarioResourceId, bool beforeScenario)
        {
            var task = await SingletonMonoBehaviour<ScenarioDialogPrefabCache>.Instance.DeployScenarioMainDialog(this);
            var _scenarioMainDialog = task;
            SceneModel.View.Block = false;
            _scenarioMainDialog.Show(new ScenarioMainDialog.ShowParameterType(true)
            {
                ScenarioResourceId = scenarioResourceId,
                IsBackSceneFlag = true, // 最後はいつもと同じ挙動で問題ない
                IsTutorialFlag = false,
                OnScenarioEnd = () =>
                {
                    // Because the local is cleared after hiding, a repeated end callback skips
                    // Hide, but FinishScenario is still called each time.
                    if (_scenarioMainDialog != null)
                    {
                        _scenarioMainDialog.Hide();
                        _scenarioMainDialog = null;
                    }

                    _manager.FinishScenario(beforeScenario);
                }
            });
        }
    }
}

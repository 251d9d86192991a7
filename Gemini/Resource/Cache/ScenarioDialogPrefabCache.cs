/*
 * Holds two scenario prefabs and deploys them on request. The main dialog goes through the static
 * DeployAsDialog with a null third argument. The log list is built by calling Deploy on its prefab
 * with a list layout option and an optional parent Transform. No state is kept besides the
 * Inspector-set references.
 */
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Scenario;

namespace Gemini.Resource.Cache
{
    /// <summary>
    /// シナリオメインプレハブのキャッシュ
    /// </summary>
    [Prefab("PrefabCache/" + nameof(ScenarioDialogPrefabCache), true)]
    public class ScenarioDialogPrefabCache : SingletonMonoBehaviour<ScenarioDialogPrefabCache>
    {
        [SerializeField]
        private ScenarioMainDialog scenarioMainDialogPrefab;

        /// <summary>
        /// <see cref="ScenarioMainDialog"/> の prefab を配置する
        /// </summary>
        public async Task<ScenarioMainDialog> DeployScenarioMainDialog(IDeployerComponent deployer)
        {
            return await ScenarioMainDialog.DeployAsDialog(scenarioMainDialogPrefab, deployer, null);
        }

        [SerializeField]
        private ScenarioLogList scenarioLogListPrefab;

        /// <summary>
        /// シナリオログのリストをを配置する
        /// </summary>
        public async Task<ScenarioLogList> DeployScenarioLogList(IDeployerComponent deployer,
            ListLayoutOption layoutOption, Transform parent = null)
        {
            // parent defaults to null and is passed straight to Deploy, so where the list is
            // placed when no parent is given is decided inside Deploy, not here.
            return await scenarioLogListPrefab.Deploy(scenarioLogListPrefab, deployer, layoutOption, parent);
        }
    }
}

/*
 * The child side of deployment: it keeps its deployer and scene model, gives its RectTransform,
 * and can deploy further children of its own.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Deployerの下に配置されるコンポーネント
    /// </summary>
    public interface IDeployableComponent
    {
        IDeployerComponent Deployer { get; set; }

        SceneModel SceneModel { get; set; }

        RectTransform GetRect();

        Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption);

        /// <summary>
        /// PrefabType must be a Component that is both deployable and a deployer, so the copy can
        /// take children itself; layout and parent are optional.
        /// </summary>
        Task<PrefabType> Deploy<PrefabType>(PrefabType original, IDeployerComponent deployer, LayoutOption layoutOption = null,
            Transform parentTransform = null) where PrefabType : Component, IDeployableComponent, IDeployerComponent;

        void Undeploy(bool removeFromDeployer = false);
    }
}

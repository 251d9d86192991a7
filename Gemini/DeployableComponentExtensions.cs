/*
 * Lets a prefab deploy itself. Each extension forwards the prefab to a deploy routine that takes
 * it as an argument, so the caller names it only once.
 */
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// Prefab側から呼ぶ配置（prefab.Deploy(deployer) / prefab.DeployAsDialog(deployer)）
    /// </summary>
    public static class DeployableComponentExtensions
    {
        public static Task<PrefabType> Deploy<PrefabType>(this PrefabType prefab, IDeployerComponent deployer, LayoutOption layoutOption = null,
            UnityEngine.Transform parentTransform = null)
            where PrefabType : DeployableComponentBase
        {
            // The prefab is passed both as the receiver and as the prefab argument.
            return prefab.Deploy(prefab, deployer, layoutOption, parentTransform);
        }

        public static Task<PrefabType> DeployAsDialog<PrefabType>(this PrefabType prefab, IDeployerComponent deployer)
            where PrefabType : DeployableComponentBase
        {
            // object is used only to close the generic type so that the static DeployAsDialog can
            // be reached.
            return DialogComponentBase<object>.DeployAsDialog(prefab, deployer);
        }
    }
}

/*
 * Exposes a FrameWindow prefab set in the inspector and deploys it with a given deployer and
 * layout option, passing the prefab as its own first argument to Deploy.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Cache
{
    [Prefab("PrefabCache/FrameWindowPrefabCache")]
    public class FrameWindowPrefabCache : SingletonMonoBehaviour<FrameWindowPrefabCache>
    {
        [SerializeField]
        private FrameWindow frameWindow;
        public FrameWindow FrameWindow => frameWindow;

        public async Task<FrameWindow> DeployFrameWindow(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return await frameWindow.Deploy(frameWindow, deployer, layoutOption, null);
        }
    }
}

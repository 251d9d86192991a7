/*
 * The parent side of deployment: it keeps the list of deployed children and gives the Transform
 * they go under.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 子コンポーネントを配置できるコンポーネント
    /// </summary>
    public interface IDeployerComponent
    {
        List<IDeployableComponent> DeployedComponents { get; set; }

        SceneModel SceneModel { get; }

        Transform GetTransform();
    }
}

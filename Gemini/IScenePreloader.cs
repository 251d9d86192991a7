/*
 * Preload is awaited with the scene model, and IDisposable makes each preloader disposable.
 */
using System;
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// シーンのレイヤーを表示する前に素材を読み込むコンポーネント。レイヤーを外すときに破棄される。
    /// </summary>
    public interface IScenePreloader : IDisposable
    {
        Task Preload(SceneModel sceneModel);
    }
}

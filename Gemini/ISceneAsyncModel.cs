/*
 * Two awaitable steps on a scene model, InitializeAsync and LoadAsync.
 */
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// 非同期で初期化するシーンのモデル
    /// </summary>
    public interface ISceneAsyncModel
    {
        Task InitializeAsync(SceneModel model);

        Task LoadAsync(SceneModel model);
    }
}

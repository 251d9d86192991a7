/*
 * Initialize, Finalize and Load, each given the SceneModel and run synchronously.
 */
namespace Gemini
{
    /// <summary>
    /// シーンのモデル層に置かれるコンポーネント
    /// </summary>
    public interface ISceneModel
    {
        void Initialize(SceneModel model);

        void Finalize(SceneModel model);

        void Load(SceneModel model);
    }
}

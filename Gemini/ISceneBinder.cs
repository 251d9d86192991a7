namespace Gemini
{
    /// <summary>
    /// シーンのレイヤーを SceneModel に結び付けるコンポーネント
    /// </summary>
    public interface ISceneBinder
    {
        void Bind(SceneModel model);

        void Unbind();
    }
}

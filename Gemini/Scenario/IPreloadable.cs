/*
 * Lets a scenario command load its assets before it plays, as an awaitable task.
 */
using System.Threading.Tasks;

namespace Gemini.Scenario
{
    /// <summary>
    /// 再生前に素材を読み込んでおけるシナリオコマンド
    /// </summary>
    public interface IPreloadable
    {
        Task Preload();
    }
}

/*
 * Derives from DefaultBinder and overrides Bind with an empty body that does not call the base
 * implementation.
 */
using GeServerAgent.Model.Service;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// 親愛度イベント、ユニット選択二タブバインダ。
    /// </summary>
    public class DearEventUnitSelectedBinder : DefaultBinder
    {
        public override void Bind(SceneModel model)
        {

        }
    }
}

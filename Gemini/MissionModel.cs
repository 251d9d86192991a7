/*
 * Holds the mission page's tab menu model; Initialize and Finalize do nothing.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini {
    public class MissionModel : PageModelBase
    {
        public MissionPageTabMenuModel TabMenu { get; } = new MissionPageTabMenuModel();
        
        public override void Initialize(SceneModel model)
        {
        }

        public override void Finalize(SceneModel model)
        {
        }
    }
}

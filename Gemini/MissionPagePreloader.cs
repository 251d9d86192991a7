/*
 * Preloader for the mission page that loads nothing and completes at once.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;

namespace Gemini {
    public class MissionPagePreloader : PagePreloaderBase<MissionModel>
    {
        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }
    }
}

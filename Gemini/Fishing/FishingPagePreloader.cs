/*
 * Preloader for the fishing page whose hooks both finish immediately without loading anything.
 */
using System.Threading.Tasks;

namespace Gemini.Fishing
{
    public class FishingPagePreloader : PagePreloaderBase<FishingModel>
    {
        public override Task Preload(SceneModel sceneModel)
        {
            return Task.CompletedTask;
        }

        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }

    }
}

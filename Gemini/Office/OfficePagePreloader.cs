/*
 * Preloads the office page, but its preload step does nothing and completes at once.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;

namespace Gemini.Office
{
    public class OfficePagePreloader : PagePreloaderBase<OfficePageModel>
    {
        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }
    }
}

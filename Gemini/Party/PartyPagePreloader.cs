/*
 * Preloader for the party page with nothing to load; PagePreload finishes at once with a completed
 * task.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Party
{
    /// <summary>
    /// PartyPagePreloader
    /// </summary>
    public class PartyPagePreloader : PagePreloaderBase<PartyPageModel>
    {
        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }
    }
}

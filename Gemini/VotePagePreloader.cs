/*
 * Preloader for the vote page that loads nothing ahead of time and completes at once.
 */
using System.Threading.Tasks;
using Gemini.Vote;

namespace Gemini
{
    public class VotePagePreloader : PagePreloaderBase<VotePageModel>
    {
        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }
    }
}

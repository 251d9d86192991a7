/*
 * Preloader for the present page that loads nothing and completes immediately.
 */
using GeServerAgent.Model.Service;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PresentPagePreloader : PagePreloaderBase<PresentPageModel>
    {
        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }
    }
}

/*
 * Before the page opens, awaits the expedition service's check of whether expeditions are open.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using Gemini.Expedition;

namespace Gemini
{
    public class PreExpeditionPreloader : PagePreloaderBase<ExpeditionModel>
    {
        protected override async Task PagePreload()
        {
            try
            {
                await ExpeditionService.Instance.ExpeditionCheckOpen();
            }
            catch (Exception ex)
            {
                // Failures go to the shared exception handler instead of propagating, so the
                // preload task still completes.
                ExceptionHandler.Instance.Handle(ex);
            }
           
        }
    }
}

/*
 * Preloader for the detail scene; it preloads nothing and only exposes the background setting that
 * DetailLayer loads each time the dialog is shown.
 */
using System.Threading.Tasks;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Resource.Cache;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;

namespace Gemini
{
    public class DetailPreloader : DefaultPreloader
    {
        [SerializeField]
        public BackgroundImageSetting background;

        /// <summary>
        /// プリロード
        /// </summary>
        public override Task Preload(SceneModel sceneModel)
        {
            try
            {
                // Nothing is loaded in advance, so the returned task is already complete; any
                // exception is logged and rethrown.
                return Task.CompletedTask;
            }
            catch (System.Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }
        public override void Dispose()
        {
        }
    }
}

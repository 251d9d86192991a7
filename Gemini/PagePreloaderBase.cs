/*
 * Base preloader for a page. Preload records the scene model and its page model, preloads the
 * page's background and BGM settings when they are set, and then runs the subclass PagePreload.
 * Any failure is logged and rethrown so the caller still sees it. PageBinderBase reads
 * BackgroundImageSetting and BgmSetting from here when the page becomes current.
 */
namespace Gemini
{

    using System;
    using System.Threading.Tasks;
    using GeServerAgent.Utility;
    using UnityEngine;

    /// <summary>Page上でロードしておくべきもの</summary>
    public abstract class PagePreloaderBase<PageModelType> : DefaultPreloader
        where PageModelType : PageModelBase
    {
        [SerializeField]
        protected BackgroundImageSetting backgroundImageSetting;
        [SerializeField]
        private BgmSetting bgmSetting;

        /// <summary>
        /// prefab内でセットされてる
        /// </summary>
        public virtual BackgroundImageSetting BackgroundImageSetting
        {
            get { return backgroundImageSetting; }
        }


        public virtual BgmSetting BgmSetting
        {
            get { return bgmSetting; }
        }

        protected SceneModel SceneModel { get; private set; }

        /// <summary>
        /// シーンのPageModel
        /// </summary>
        public PageModelType PageModel { get; set; }

        public override async Task Preload(SceneModel sceneModel)
        {
            try
            {
                this.SceneModel = sceneModel;
                PageModel = sceneModel.FindModel<PageModelType>();

                // Pageが持っている背景
                if (this.BackgroundImageSetting)
                {
                    // The background load is awaited, while the BGM preload on the next line is
                    // called without await.
                    await this.BackgroundImageSetting.Preload();
                }
                // Pageが持っているBGM
                bgmSetting?.Preload();

                await PagePreload();
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                throw;
            }
        }

        protected abstract Task PagePreload();


        /// <summary>Last sceneから出たとき</summary>
        public override void Dispose()
        {
        }
    }
}

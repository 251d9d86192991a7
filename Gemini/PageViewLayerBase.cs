/*
 * Base view layer for a page that adds to ViewLayerBase's layer switching by following the page
 * model's enter and leave events raised by PageBinderBase. On enter it calls OnEnterPage with a
 * first-time flag. On leave it calls OnLeavePage and then undeploys every deployed component.
 * Errors in either handler are logged and rethrown.
 */
namespace Gemini
{
    using System;
    using System.Threading.Tasks;
    using UniRx;
    using FlagNameType = SceneFlag;
    using GeServerAgent.Utility;
    using GeServerAgent.Model.Entity.Define;

    public abstract class PageViewLayerBase<PageModelType> : ViewLayerBase
        where PageModelType : PageModelBase
    {
        public abstract FlagNameType MySceneFlag { get; }
        public PageModelType PageModel { get; private set; }
        /// <summary>
        /// Separate from the base _isFirstEnter, which tracks layer entries; this flag tracks page
        /// entries only and stays true if the first OnEnterPage throws.
        /// </summary>
        private bool _isFirstEnterPage = true;
        protected abstract DestinationPageType MyPageType { get; }

        public override void Bind(SceneModel model)
        {
            SceneModel = model;
            // Both subscriptions below use PageModel directly, so the SceneModel must hold a model
            // of PageModelType.
            PageModel = model.FindModel<PageModelType>();

            PageModel.OnEnterPage.Subscribe(async _ =>
            {
                try
                {
                    await OnEnterPage(_isFirstEnterPage);

                    if (_isFirstEnterPage)
                    {
                        _isFirstEnterPage = false;
                    }
                }
                catch (Exception err)
                {
                    GeLogger.Error(err);
                    throw;
                }
            });

            PageModel.OnLeavePage.Subscribe(async _ =>
            {
                try
                {
                    await OnLeavePage();

                    if (DeployedComponents != null)
                    {
                        foreach (var item in DeployedComponents)
                            item.Undeploy(false);
                        DeployedComponents.Clear();
                    }
                }
                catch (Exception err)
                {
                    GeLogger.Error(err);
                    throw;
                }
            });

            // The base Bind runs after these subscriptions; it sets SceneModel again, binds the
            // layer events and then calls ViewLayerBind.
            base.Bind(model);
        }

        protected abstract Task OnEnterPage(bool isFirstEnter);
        protected abstract Task OnLeavePage();
    }
}

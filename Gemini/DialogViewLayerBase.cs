/*
 * Base for view layers driven by dialog requests. Bind listens for dialogs shown on the scene view
 * and calls OnViewLayerShow only when the arguments match this layer's parameter type.
 * HideViewLayer undeploys every deployed component, hides the layer and then calls
 * OnViewLayerHide.
 */
using System.Threading.Tasks;
using UniRx;

namespace Gemini
{

    public abstract class DialogViewLayerBase<ShowParameterType> : PageDialogViewLayer where ShowParameterType : class
    {
        public override void Bind(SceneModel model)
        {
            SceneModel = model;

            // The `is` test is false for null arguments and for arguments of any other type, so
            // those requests never reach OnViewLayerShow.
            model.View.OnShowDialog
                .Where(x => x.args is ShowParameterType)
                .Subscribe(async x => await OnViewLayerShow(x.args as ShowParameterType))
                .AddTo(Disposables);
        }


        protected abstract Task OnViewLayerShow(ShowParameterType param);

        protected void HideViewLayer()
        {
            foreach (var deployedComponent in DeployedComponents)
            {
                deployedComponent.Undeploy(false);
            }
            DeployedComponents.Clear();
            GetComponent<ViewLayer>().Hide();
            OnViewLayerHide();
        }

        protected abstract void OnViewLayerHide();
    }
}

/*
 * Dialog base that also exposes the page model of the scene it is deployed into. It looks the
 * model up before the base deploy runs and clears it before the base undeploy runs.
 */
using System.Threading.Tasks;

namespace Gemini
{
    public abstract class PageDialogComponentBase<PageModelType, ShowParameterType> : DialogComponentBase<ShowParameterType>
        where PageModelType : PageModelBase
    {
        public PageModelType PageModel { get; private set; }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            PageModel = deployer.SceneModel.FindModel<PageModelType>();

            await base.OnDeploy(deployer, layoutOption);
        }

        public override void OnUndeploy()
        {
            PageModel = null;

            base.OnUndeploy();
        }
    }
}

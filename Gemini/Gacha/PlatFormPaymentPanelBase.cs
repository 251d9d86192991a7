/*
 * Payment panel base that adds a settable selected payment. Deploy and undeploy do nothing, and
 * initialization only sets a flag.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using System.Threading.Tasks;

namespace Gemini.Gacha
{
    public abstract class PlatFormPaymentPanelBase : MultiPaymentPanelBase
    {
        private GachaPaymentEntity _paymentSelect = null;
        public GachaPaymentEntity PaymentSelect { get => _paymentSelect; set => _paymentSelect = value; }

        /// <summary>
        /// Set on the first OnInitialize, so later calls return early.
        /// </summary>
        private bool _initialized = false;

        protected override Task OnDeployPanel()
        {
            return Task.CompletedTask;
        }

        protected override void OnUndeployPanel()
        {
        }

        protected override void OnInitialize()
        {
            if (_initialized)
                return;

            _initialized = true;
        }
    }
}

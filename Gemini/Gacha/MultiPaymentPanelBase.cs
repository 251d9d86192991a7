/*
 * Base for gacha panels that keep a single-draw payment and a multi-draw payment, exposed
 * read-only.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace Gemini.Gacha
{
    public abstract class MultiPaymentPanelBase : MainPanelBase
    {
        protected GachaPaymentEntity _payment = null;
        protected GachaPaymentEntity _paymentForMulti = null;

        public GachaPaymentEntity Payment { get => _payment; }
        public GachaPaymentEntity PaymentForMulti { get => _paymentForMulti; }
    }
}

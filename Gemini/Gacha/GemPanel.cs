/*
 * Runs the gem gacha tab: a refresh reloads the banner and then selects gem payments, and every
 * draw click is passed to PageModel's gem handler together with this panel.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace Gemini.Gacha
{
	public class GemPanel : MultiPaymentPanelBase
	{
		protected override GachaTabType GachaTabType => GachaTabType.GEM;

		protected override Task OnDeployPanel()
		{
			return Task.CompletedTask;
		}

		protected override void OnUndeployPanel()
		{
		}

		protected override void OnInitialize()
		{
		}

		protected async override Task OnRefresh()
		{
			await RefreshGachaBanner();
			SetPayments();
		}

		public async override Task OnClickGachaDrawButton(GachaButtonType buttonType)
		{
			await PageModel.OnClickGemGachaDrawButton(buttonType, this);
		}

		/// <summary>
		/// Only GEM entries are kept: DrawCount 1 sets _payment and anything above 1 sets
		/// _paymentForMulti, with later entries overwriting earlier ones. PAID_GEM, PLATFORM and
		/// all other types are skipped.
		/// </summary>
		private void SetPayments()
		{
			_payment = null;
			_paymentForMulti = null;
			if (null == PageModel.CurrentGacha)
			{
				return;
			}
			var gachaPayments = PageModel.CurrentGachaViewEntity.GachaPayment;
			if (gachaPayments == null || gachaPayments.Count < 1)
			{
				return;
			}
			foreach (var payment in gachaPayments)
			{
				switch (payment.PaymentMethodType)
				{
					case GachaPaymentMethodType.GEM:
					{
						if (1 == payment.DrawCount)
						{
							_payment = payment;
						}
						else if (1 < payment.DrawCount)
						{
							_paymentForMulti = payment;
						}
						break;
					}
					case GachaPaymentMethodType.PAID_GEM:
					case GachaPaymentMethodType.PLATFORM:
					{
						continue;
					}
				}
			}
		}
	}
}

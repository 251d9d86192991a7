/*
 * Runs the limited gacha tab: a refresh reloads the banner and picks PLATFORM payments, and every
 * draw click goes to PageModel's platform handler.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace Gemini.Gacha
{
	public class LimitedPanel : PlatFormPaymentPanelBase
	{
		protected override GachaTabType GachaTabType => GachaTabType.LIMITED;

		protected async override Task OnRefresh()
        {
            await RefreshGachaBanner();
			SetPayments();
        }

		public override async Task OnClickGachaDrawButton(GachaButtonType buttonType)
		{
			await PageModel.OnClickPlatFormGachaDrawButton(buttonType, this);
		}

		/// <summary>
		/// Only PLATFORM entries are used, split by DrawCount into single and multi. With no
		/// current gacha or no payments, both fields stay null.
		/// </summary>
		protected void SetPayments()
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
					case GachaPaymentMethodType.PLATFORM:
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
				}
			}
		}
	}
}

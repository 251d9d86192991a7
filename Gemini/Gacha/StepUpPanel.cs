/*
 * Step-up gacha panel. A refresh redraws the banner and then picks payments from the current
 * gacha, and draw buttons are passed to the page model's gem or platform handler.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Utility;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Gacha
{
	public class StepUpPanel : PlatFormPaymentPanelBase
	{
		protected override GachaTabType GachaTabType => GachaTabType.STEP_UP_GACHA;

		protected override async Task OnRefresh()
		{
			await RefreshGachaBanner();
			SetPayments();
		}

		/// <summary>
		/// GEM_1 and GEM_10 share the gem handler, and PLATFORM_1 and PLATFORM_10 share the
		/// platform handler. Any other button type completes without doing anything.
		/// </summary>
		public override async Task OnClickGachaDrawButton(GachaButtonType buttonType)
		{
			switch (buttonType)
			{
				// 1連ジェム
				case GachaButtonType.GEM_1:
				// 10連ジェム
				case GachaButtonType.GEM_10:
					await PageModel.OnClickGemGachaDrawButton(buttonType, this);
					break;

				// 1連課金
				case GachaButtonType.PLATFORM_1:
				// 10連課金
				case GachaButtonType.PLATFORM_10:
					await PageModel.OnClickPlatFormGachaDrawButton(buttonType, this);
					break;
			}
		}

		/// <summary>
		/// Both payments are cleared first, so no current gacha or an empty payment list leaves
		/// them null. For GEM or PLATFORM payments, a DrawCount of 1 sets the single payment and a
		/// count above 1 sets the multi payment. Later matches overwrite earlier ones, and counts
		/// of 0 or less are ignored. For example, GEM x1, GEM x10, PLATFORM x10 gives GEM x1 and
		/// PLATFORM x10.
		/// </summary>
		protected void SetPayments()
		{
			_payment = null;
			_paymentForMulti = null;

			if (null == PageModel.CurrentGacha)
			{
				return;
			}

			List<GachaPaymentEntity> gachaPayments = PageModel.CurrentGachaViewEntity.GachaPayment;

			if(null == gachaPayments || gachaPayments.Count < 1)
            {
				return;
            }

			foreach (GachaPaymentEntity payment in gachaPayments)
			{
				GachaPaymentMethodType methodType = payment.PaymentMethodType;

				if (GachaPaymentMethodType.GEM == methodType || GachaPaymentMethodType.PLATFORM == methodType)
				{
					if (1 == payment.DrawCount)
					{
						_payment = payment;
					}
					else if (1 < payment.DrawCount)
					{
						_paymentForMulti = payment;
					}
				}
			}
		}
	}
}

/*
 * Runs the choose-pickup gacha tab, where the player picks one pickup unit for the current gacha
 * through a dialog; after that, the panel shows the unit's name and icon in place of the choose
 * button. OnDeployPanel wires the button, the dialog opener and the completion callback. OnRefresh
 * reloads the banner, selects payments and then redraws the pickup area. Draw clicks are routed by
 * button type to PageModel's gem or platform handler.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Service;

namespace Gemini.Gacha
{
	public class ChoosePickupPanel : PlatFormPaymentPanelBase
	{
		protected override GachaTabType GachaTabType => GachaTabType.CHOOSE_PICKUP;

		[SerializeField]
		private GameObject unPickupChoose; 
		[SerializeField]
		private Text unitNameText;
		[SerializeField]
		private Button choosePickupButton;
		[SerializeField]
		private GameObject pickupChoosen;
		[SerializeField]
		private GameObject unitIcon;
		private Action ShowChoosePickup { get; set; }
		protected override Task OnDeployPanel()
		{
			choosePickupButton.OnClick(_ =>
			{
				// A nonzero unitId means a unit is already stored for this gacha, so the click
				// only shows a message and the dialog is not opened.
				var pickupUnit = PageModel.GetCurrentChoosePickupGachaEntity(PageModel.CurrentGachaViewEntity.GachaId);
				if(pickupUnit.unitId != 0)
				{
					SceneModel.View.ShowConfirmDialog(
						"確認", "既に選択済みです。"
					);
					return;
				}
				ShowChoosePickup?.Invoke();
			});

			// Called by the dialog with the picked unit. It stores the unit under the current
			// gacha id, redraws the pickup area and has the page refresh its draw buttons.
			var completeAction = new Action<CurrentGachaChoosePickupUnitEntity>(choosePickupUnit =>
			{
				PageModel.SetChoosePickupGachaEntity(PageModel.CurrentGachaViewEntity.GachaId, choosePickupUnit);

				updateChoosePickupPanelUI();
				PageModel.InvokeRefreshGachaDrawButton();
			});

			// The dialog is deployed from the prefab cache on every opening. It is then shown with
			// the current gacha and refreshed after Show.
			ShowChoosePickup = async () =>
			{
				var choosePickupDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployChoosePickupGachaDialog(this);
				choosePickupDialog.Show(new ChoosePickupGachaDialog.ShowParameterType
				{
					OnClickClose = () =>
					{
						choosePickupDialog.Hide();
					},
					Gacha = PageModel.CurrentGachaViewEntity,
					CompleteAction = completeAction
				});
				await choosePickupDialog.Refresh();
			};

			return Task.CompletedTask;
		}

		protected override void OnUndeployPanel()
		{
		}

		public async override Task OnClickGachaDrawButton(GachaButtonType buttonType)
		{
			// Gem button types go to the gem handler and platform types to the platform handler.
			// Any other button type does nothing.
			switch (buttonType)
			{
				case GachaButtonType.PAY_50GEM:
				case GachaButtonType.PAY_500GEM:
				{
					await PageModel.OnClickGemGachaDrawButton(buttonType, this);
					break;
				}
				case GachaButtonType.PAY_50BRONZE:
				case GachaButtonType.PAY_5SILVER:
				{
					await PageModel.OnClickPlatFormGachaDrawButton(buttonType, this);
					break;
				}
			}
		}

		protected override void OnInitialize()
		{
		}

		protected override async Task OnRefresh()
		{
			await RefreshGachaBanner();
			SetPayments();

			// ガシャバナー再設定後の、ピックアップ枠再設定
			updateChoosePickupPanelUI();
		}

		/// <summary>
		/// This is async void, so its callers do not wait for it. It loads the choice for the
		/// current gacha before reading it.
		/// </summary>
		private async void updateChoosePickupPanelUI()
		{
			await PageModel.LoadChoosePickUpGachaEntity(PageModel.CurrentGachaViewEntity.GachaId);
			var gachaChoosePickupUnit = PageModel.GetCurrentChoosePickupGachaEntity(PageModel.CurrentGachaViewEntity.GachaId);
			// ピックアップキャラ、選択済みならピックアップ選択ボタンを見えなく、あと選択済みキャラのアイコンを表示
			if(gachaChoosePickupUnit.isChoosen())
			{
				unPickupChoose.gameObject.SetActive(false);
				pickupChoosen.gameObject.SetActive(true);
				choosePickupButton.gameObject.SetActive(false);
				var unitId = gachaChoosePickupUnit.unitId;
				var unitEntity = UnitService.Instance.CreateEmptyUnitEntity(unitId, 1, 1);
				unitNameText.text = unitEntity.UnitName;
				UnitIcon.GetInstance(unitEntity, unitIcon.transform).IsMaxStatusCautionVisible = true;
				PageModel.InvokeRefreshGachaDrawButton();
			}
			else
			{
				pickupChoosen.gameObject.SetActive(false);
				unPickupChoose.gameObject.SetActive(true);
				choosePickupButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// PLATFORM or GEM entries with DrawCount 1 set _payment, and entries above 1 set
		/// _paymentForMulti. Later matches overwrite earlier ones, so either field may stay null.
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
					case GachaPaymentMethodType.PLATFORM:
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
				}
			}
		}
	}
}

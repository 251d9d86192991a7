/*
 * Runs the friend-point gacha tab. The player's friend points bound how many single draws the box
 * buttons offer, up to MAX_GACHA_DRAW, and a chosen count is turned into a priced payment for the
 * confirmation dialog. OnDeployPanel binds the count and confirm callbacks, OnRefresh selects
 * payments and redraws the buttons, and ShowConfirmationDialog draws, plays a blocking result
 * animation and opens the result dialog. The single payment entity is edited in place for each
 * confirmation and then reset to its stored unit price.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Gacha
{
	public class FriendPointPanel : MultiPaymentPanelBase
	{
		[SerializeField]
		private Text playerFp;
		[SerializeField]
		private Button friendPointGachaButton;		// 単発
		[SerializeField]
		private Image freinPointImageOn;
		[SerializeField]
		private Image freinPointImageOff;
		[SerializeField]
		private Button friendPointTenGachaButton;   //  10連ガシャ
		[SerializeField]
		private Image freinPointTenImageOn;
		[SerializeField]
		private Image freinPointTenImageOff;
		[SerializeField]
		private Button friendPointMultiGachaButton;     // multiガシャ
		[SerializeField]
		private Image freinPointMultiImageOn;
		[SerializeField]
		private Image freinPointMultiImageOff;

		[SerializeField]
		private BoxGachaReseltAnimation boxGachaReseltAnimationPrefab;
		private BoxGachaReseltAnimation boxGachaReseltAnimation;

		[SerializeField]
		private Image boxGachaReseltAnimationBg;
		private Image animationBlockBg;

		/// <summary>
		/// Assigned from _payment in OnRefresh, so edits to its Price and DrawCount change that
		/// same entity.
		/// </summary>
		private GachaPaymentEntity friendGachaPayment;
		// 単発1回分の消費フレンドポイント
		private int friendGachaUnitPrice;

		// 消費フレンドポイント、残存フレンドポイント、引く回数
		private int requiredFriendPoint;
		private int afterFp;
		private int drawCount;

		protected override GachaTabType GachaTabType => GachaTabType.FRIEND;
		private FriendSocialStatusEntity socialStatus => ServerProvider.Model.Friend.GetSocialStatus();
		[SerializeField]
		private BoxGachaButtons boxGachaRoot;
		private const int MAX_GACHA_DRAW = 100;

		[SerializeField]
		private Sprite friendPointSprite;

		protected override Task OnDeployPanel()
		{
			//  押した時のイベンドを割り振る
			boxGachaRoot.Bind(
				async (count) =>
				{
					// Example: with a price of 10 and a count of 7, requiredFriendPoint is 70;
					// with 100 friend points, afterFp is 30.
					requiredFriendPoint = friendGachaPayment.Price * count;
					afterFp = (int)socialStatus.FriendPoint - requiredFriendPoint;
					drawCount = count;
				}, 
				async (isTenDraw) =>
				{
					// A single draw rewrites the unit payment to the total price and chosen count.
					// A ten draw instead sets PaymentForMulti's DrawCount to 1.
					if (!isTenDraw)
					{
						friendGachaPayment.Price = requiredFriendPoint;
						friendGachaPayment.DrawCount = drawCount;
					}
					else
					{
						PaymentForMulti.DrawCount = 1;
					}
					await ShowConfirmationDialog(isTenDraw ? PaymentForMulti : friendGachaPayment,
					socialStatus.FriendPoint, afterFp);
				});
			return Task.CompletedTask;
		}

		protected override void OnUndeployPanel()
		{
			// A non-null background means the result animation is still running, because the
			// animation clears this field when it finishes.
			if (animationBlockBg != null)
			{
				Destroy(animationBlockBg.gameObject);
			}
		}

		protected override void OnInitialize()
		{
			// 更新時フレンドポイント表示も更新する
			PageModel.OnRefreshFriendPoint
				.Subscribe(_ =>
				{
					FriendSocialStatusEntity status = ServerProvider.Model.Friend.GetSocialStatus();
					long friendPoint = 0;
					if (null != status)
					{
						friendPoint = status.FriendPoint;
					}
					playerFp.text = friendPoint.ToString();
				})
				.AddTo(this);
		}

		protected async override Task OnRefresh()
		{
			await RefreshGachaBanner();
			// Payments are selected only while both fields are null, so later refreshes keep the
			// same entities along with any in-place edits.
			if (null == _payment && null == _paymentForMulti)
			{
				SetPayments();
			}
			FriendSocialStatusEntity status = ServerProvider.Model.Friend.GetSocialStatus();
			playerFp.text = status.FriendPoint.ToString();
			friendGachaPayment = _payment;
			RefreshButton();
		}

		private void RefreshButton()
		{
			// フレンドPの所持量及び1回当たりのに必要フレンドポイントに基づく、何回できることを計算
			int canDraw = Mathf.Min((int)socialStatus.FriendPoint / friendGachaPayment.Price, MAX_GACHA_DRAW);
			boxGachaRoot.Refresh(canDraw, friendGachaPayment.Price, MAX_GACHA_DRAW, friendPointSprite);
		}

		public override Task OnClickGachaDrawButton(GachaButtonType buttonType)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Only FRIEND entries count. The first with DrawCount 1 becomes _payment and records the
		/// unit price, the first with DrawCount 10 becomes _paymentForMulti, and later duplicates
		/// are ignored.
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
					case GachaPaymentMethodType.FRIEND:
					{
						if (1 == payment.DrawCount && _payment == null)
						{
							_payment = payment;
							friendGachaUnitPrice = payment.Price;
						}
						else if (10 == payment.DrawCount && _paymentForMulti == null)
						{
							_paymentForMulti = payment;
						}
						break;
					}
				}
			}
		}
		
		public override async Task ShowConfirmationDialog(GachaPaymentEntity payment, long beforeAmount, long afterAmount)
		{
			GachaConfirmationDialog.ShowParameterType confirmationDialogParam = null;

			// Runs when OK is pressed in the confirmation dialog. Only LOTTERY gachas draw, yet
			// InvokeGachaDrawCompleted runs for every type, and any exception goes to
			// ExceptionHandler.
			var completeAction = new Action<GachaPaymentEntity, long?>(async (_payment, unitId) =>
			{
				try
				{
					if (PageModel.CurrentGachaViewEntity.GachaType == GachaType.LOTTERY)
					{
						GachaDrawResultEntity drawResult = null;
						drawResult = await PageModel.DrawGachaAsync(_payment, _payment.DrawCount);
						// An expired item returns before the refresh. It hides the animation
						// background and skips the completed notification.
						if (drawResult.ItemUsageState == ItemUsageState.EXPIRE)
						{
							SceneModel.View.ShowMessageDialog(
								"確認", "アイテムの使用期限が過ぎています。"
							);
							//  演出止める
							boxGachaReseltAnimationBg.gameObject.SetActive(false);
							return;
						}

						await Refresh();
						PageModel.RefreshGachaTicketList();

						bool shgowDialog = false;

						if (null == boxGachaReseltAnimation)
						{
							boxGachaReseltAnimation = Instantiate(boxGachaReseltAnimationPrefab);
							SceneModel.World.SetGroup(boxGachaReseltAnimation.transform, SceneWorld.Group.FrontCanvasEffect, true);
						}

						// Puts a copy of the background under the main layer canvas and starts the
						// animation. After 2.5 seconds it sets the flag and removes the copy, and
						// the WaitUntil below holds this callback until then.
						Observable.ReturnUnit()
							.Do(_ =>
							{
								animationBlockBg = Instantiate(boxGachaReseltAnimationBg);
								animationBlockBg.gameObject.SetActive(true);
								var canvas = GetComponentInParent<SceneView>().GetLayerCanvas(SceneView.Order.Main);
								animationBlockBg.transform.parent = canvas.transform;
							})
							.Do(_ =>
							{
								boxGachaReseltAnimation?.Play(1, 1.0);
							})
							.Delay(TimeSpan.FromSeconds(2.5))
							.Subscribe(_ =>
							{
								shgowDialog = true;
								Destroy(animationBlockBg.gameObject);
								animationBlockBg = null;
							});
						await new UnityEngine.WaitUntil(() => shgowDialog);
						Destroy(boxGachaReseltAnimation.gameObject);
						boxGachaReseltAnimation = null;


						var resultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaBoxResultDialog(this);
						// confirmationDialogParam is captured by this closure and is assigned
						// after the lambda is created, so it holds a value by the time OK runs.
						resultDialog.Show(new MultiGachaResultDialog.ShowParameterType
						{
							DrawResult = drawResult,
							ConfirmDialogParam = confirmationDialogParam,
							DrawCount = _payment.DrawCount,
							GachaPageModel = PageModel,
							IsFriendGacha = true
						});

						await resultDialog.Panel.ShowItemIcons();
						drawResult = null;
					}
					PageModel.InvokeGachaDrawCompleted();
				}
				catch (Exception e)
				{
					SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
				}
			});

			confirmationDialogParam = new GachaConfirmationDialog.ShowParameterType(payment, PageModel)
			{
				OnClickOk = completeAction,
				BeforeAmount = beforeAmount,
				AfterAmount = afterAmount,
				IsTutorial = PageModel.Tutorial.isTutorial
			};
			var confirmationDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaConfirmationDialog(this);
			confirmationDialog.Show(confirmationDialogParam);

			// 単発の価格を1回分に戻す
			Payment.Price = friendGachaUnitPrice;
			return;
		}
	}
}

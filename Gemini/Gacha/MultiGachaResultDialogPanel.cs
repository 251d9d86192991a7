/*
 * Fills and animates the results dialog for a multi-draw gacha. OnPanelDeploy builds the icon
 * grid. SetResult (box gacha) or SetFriendGachaResult (friend-point gacha) then wires the buttons,
 * shows the payment item balance and passes the drawn items to SetGachaResultIcon, which adds one
 * hidden tile per item. ShowItemIcons runs as a coroutine and reveals the tiles one after another
 * with a particle, a sound and a scale animation. SetSkipButton has to be called before the
 * reveal, because the skip button cancels the shared token that the reveal coroutines watch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.UI.Anim;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
	public class MultiGachaResultDialogPanel : DialogPanelBase<MultiGachaResultDialog, MultiGachaResultDialog.ShowParameterType>
	{
		[SerializeField] private Button rineupButton;
		[SerializeField] private Text point;
		[SerializeField] private Image pointImage;
		[SerializeField] private GameObject buttons1;
		[SerializeField] private GameObject buttons2;
		[SerializeField] private Button[] closeButtons;
		[SerializeField] private Button[] drawButtons;
		[SerializeField] private Button resetButton;

		[SerializeField] private TextIcon textIconBase;
		[SerializeField] private BoxGachaResetComfirmDialogContent BoxGachaResetComfirmDialogContentPrefab;
		CommonIconList iconList;
		Button skipButton;
		private List<TextIcon> itemIconList = new List<TextIcon>();
		CancellationTokenSource tokenSource = new CancellationTokenSource();
		public override bool UseDialogFrame
		{
			get
			{
				return true;
			}
		}

		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			ListLayoutOption option = new ListLayoutOption
			{
				Width = 830,
				MarginTop = -76,
				MarginLeft = -830,
				Height = 375,
				UseCenterAnchor = true,
				SpacingScrollbarForSide = 8,
				BodyType = BodyType.GridLayoutGroup,
			};
			// The grid starts centred with 25-pixel spacing. SetGachaResultIcon changes its
			// padding and alignment once the tiles exist.
			this.iconList = await ListPrefabCache.Instance.CommonIconListPrefab.Deploy<CommonIconList>(ListPrefabCache.Instance.CommonIconListPrefab, this, option, null);
			iconList.ListBody.GridLayoutGroup.padding = new RectOffset(0, 0, 20, 20);
			iconList.ListBody.GridLayoutGroup.spacing = new Vector2(25f, 25f);
			iconList.ListBody.GridLayoutGroup.childAlignment = TextAnchor.MiddleCenter;

			Title = "結果";

		}
		public void SetSkipButton(Button skipButton)
		{
			this.skipButton = skipButton;
			skipButton.onClick.AddListener(() =>
			{
				// Cancelling reaches every running reveal coroutine through the token that
				// ShowItemIcons read at its start. The source is dropped afterwards.
				tokenSource?.Cancel();
				tokenSource = null;

				skipButton.gameObject.SetActive(false);
			});
		}
		public void SetResult(MultiGachaResultDialog.ShowParameterType param)
		{
			GachaPageModel gachaPageModel = param.GachaPageModel;
			GachaViewEntity gachaViewEntity = gachaPageModel.CurrentGachaViewEntity;
			CurrentGachaBoxEntity gachaBoxEntity = gachaPageModel.GetCurrentGachaBoxEntity();
			GachaPaymentEntity payment = param.ConfirmDialogParam.Payment;
			BaseItemEntity paymentItem = ItemService.Instance.GetItem(payment.ItemType, payment.SubId);
			// The sprite name is the item's resource id without its .png extension, looked up in
			// the atlas for the item's type.
			this.pointImage.sprite = ItemUtil.GetSpriteAtlas(paymentItem.ItemType).GetSprite(paymentItem.ResourceId.Replace(".png", string.Empty));
			this.pointImage.gameObject.SetActive(true);

			int drawCount = param.DrawCount;

			// 閉じるボタン
			foreach (var button in this.closeButtons)
			{
				button.OnClick(_ =>
				{
					this._parentDialog.FadeOut();
				});
			}

			this.point.text = paymentItem.Quantity.ToString();

			// 値段取得
			int price = payment.Price * drawCount;
			// price is the cost of the whole batch: a unit price of 300 with 10 draws gives 3000.
			foreach (var button in this.drawButtons)
			{
				button.OnClick(_ =>
				{
					// Pressing draw only records the payment and draw count on the page model and
					// closes the dialog.
					param.GachaPageModel.Payment = payment;
					param.GachaPageModel.nextGachaDrawCount = drawCount;
					// ダイアログは閉じる
					this._parentDialog.FadeOut();
				});

				int rest = gachaBoxEntity.TargetGachaBoxContent.CurrentTotalContainedQuantity;

				// The button is enabled only if the balance covers the batch and the box still
				// holds at least drawCount items. For example, 3000 needed with 2500 held disables
				// it, and so do 10 draws with only 7 left.
				button.interactable = (price <= paymentItem.Quantity
				                       && !(drawCount > rest));
			}

			this.resetButton.OnClick(_ =>
			{
				this.SceneModel.View.ShowConfirmDialog("確認",
					BoxGachaResetComfirmDialogContentPrefab.gameObject
					, async () =>
					{
						// On confirm, the box state for this gacha is fetched again and stored on
						// the page model. The page then refreshes and the dialog fades out.
						CurrentGachaBoxEntity newBoxEntity = await GachaService.Instance.GachaBoxProgress(gachaViewEntity.GachaId);

						gachaPageModel.SetBoxGachaEntity(gachaViewEntity.GachaId, newBoxEntity);
						// ページのリフレッシュ
						gachaPageModel.GachaPageRefresh();
						// ダイアログは閉じる
						await this._parentDialog.FadeOutAsync();
					}
					, () =>
					{

					}
					, (content, ok, cancel) =>
					{
						BoxGachaResetComfirmDialogContent resetContent =
							content.GetComponent<BoxGachaResetComfirmDialogContent>();
					});
			});

			// Exactly one button set is visible: buttons2 when the box can be reset, buttons1
			// otherwise.
			this.buttons1.SetActive(!gachaBoxEntity.IsResettable);
			this.buttons2.SetActive(gachaBoxEntity.IsResettable);
			this.rineupButton.OnClick(async _ =>
			{
				var dialog = await GachaPagePrefabCache.Instance.DeployGachaBoxLineupDialog(this);
				dialog.Show(new GachaBoxLineupDialog.ShowParameterType
				{
					GachaBoxContentEntity = gachaPageModel.GetCurrentGachaBoxEntity().TargetGachaBoxContent
				});
			});

			var newUnitIds = new HashSet<long>();
			GachaDrawResultEntity gachaResultEntity = param.DrawResult;

			//リスト表示順の取得
			var lineup = gachaBoxEntity.TargetGachaBoxContent.Details;

			// Sorts results by the DisplayPriority of their lineup entry, highest first. Units
			// match on SubId; items match on SubId (0 for a null ItemId), ItemType and Quantity.
			// First throws if a result has no matching entry, so every result must appear in the
			// lineup.
			var gachaItems = gachaResultEntity.ResultItems.OrderByDescending(
				i =>
				{
					if (i.UnitId.HasValue)
						return lineup.Where(l => l.SubId == i.UnitId).First().DisplayPriority;
					else
						return lineup.Where(
							l =>
							l.SubId == (i.ItemId ?? 0)
							&& l.ItemType == i.ItemType
							&& l.Quantity == i.Quantity).First().DisplayPriority;
				}).ToList();

			SetGachaResultIcon(gachaResultEntity, gachaItems, newUnitIds);
		}

		public void SetFriendGachaResult(MultiGachaResultDialog.ShowParameterType param)
		{
			GachaPaymentEntity payment = param.ConfirmDialogParam.Payment;
			BaseItemEntity paymentItem = ItemService.Instance.GetAllItems(ItemType.FriendPoint).First();
			ItemUtil.LoadItemImage(this.pointImage, paymentItem);
			this.pointImage.gameObject.SetActive(true);

			int drawCount = param.DrawCount;

			// 閉じるボタン
			foreach (var button in this.closeButtons)
			{
				button.OnClick(_ =>
				{
					this._parentDialog.FadeOut();
				});
			}

			this.point.text = paymentItem.Quantity.ToString();

			// 値段取得
			int requiredItemQuantity = payment.Price * drawCount;
			foreach (var button in this.drawButtons)
			{
				// The friend-point balance is read once, when the button is set up, not when it is
				// pressed.
				long friendPoind = ServerProvider.Model.Friend.GetSocialStatus().FriendPoint;
				button.OnClick(_ =>
				{
					// When points fall short of the full batch, the draw count shrinks to what
					// they can afford: 250 points at a price of 100 gives 2 draws instead of 10.
					if (friendPoind < requiredItemQuantity)
					{
						payment.DrawCount = (int)friendPoind / payment.Price;
					}
					else
					{
						payment.DrawCount = drawCount;
					}

					param.GachaPageModel.Payment = payment;
					// ダイアログは閉じる
					this._parentDialog.FadeOut();
				});

				// Zero points, or fewer than one draw costs, disables the button; any larger
				// balance yields a possibly reduced draw.
				button.interactable = (friendPoind != 0 && friendPoind >= payment.Price);
			}

			this.buttons1.SetActive(true);
			// The lineup button is hidden here. Results keep the order they arrive in, without the
			// lineup sort that SetResult applies.
			this.rineupButton.gameObject.SetActive(false);

			var newUnitIds = new HashSet<long>();
			GachaDrawResultEntity gachaResultEntity = param.DrawResult;

			SetGachaResultIcon(gachaResultEntity, gachaResultEntity.ResultItems, newUnitIds);
		}

		private void SetGachaResultIcon(GachaDrawResultEntity gachaResultEntity, List<GachaDrawResultEntity.ResultItem> gachaItems, HashSet<long> unitIds)
		{
			foreach (var resultItem in gachaItems)
			{
				TextIcon textIcon = null;

				//ガチャから取得したのがユニットなら。
				if (resultItem.UnitId.HasValue)
				{
					UnitEntity targetUnitEntity = UnitService.Instance.CreateEmptyUnitEntity(resultItem.UnitId.Value, 0, 1);
					var unitId = targetUnitEntity.UnitId;
					UnitIcon unitIcon = UnitIcon.GetInstance(targetUnitEntity, true, true);

					textIcon = Instantiate(this.textIconBase);

					textIcon.Text.text = targetUnitEntity.UnitName;

					textIcon.SetChildIcon(unitIcon);

					bool newUnit = false;

					//新ユニットの対応
					if (gachaResultEntity.NewUnitIds.Contains(unitId) && !unitIds.Contains(unitId))
					{
						newUnit = true;
						unitIds.Add(unitId);
					}

					unitIcon.LoadFaceImage();
					unitIcon.ShowNewIcon(newUnit);

					iconList.AddIconToNotScaling(textIcon, targetUnitEntity.GetPrimaryKey());
				}
				else
				{
					BaseItemEntity dropItem = ItemService.Instance
						.GetMasterItem(resultItem.ItemType.Value, resultItem.ItemId, resultItem.Quantity.Value);
					ItemIcon itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(null, dropItem);
					textIcon = Instantiate(this.textIconBase);
					textIcon.Text.text = dropItem.Name;
					textIcon.SetChildIcon(itemIcon);
					itemIcon.ShowItemQuantity(true);
					// For an item with a plus value, the icon gets that value plus a flag for
					// reaching the accessory's maximum, and the entity keeps the value too.
					if (resultItem.hasEquipmentPlusValue())
					{
						int maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(dropItem.Id);
						itemIcon.SetPulsValue(resultItem.PlusValue, (resultItem.PlusValue >= maxPlusValue));
						dropItem.PlusValue = resultItem.PlusValue;
					}
					iconList.AddIconToNotScaling(textIcon, "item" + dropItem.Id);
				}

				// Tiles start hidden and are collected in display order for ShowItemIcons to
				// reveal.
				textIcon.gameObject.SetActive(false);
				itemIconList.Add(textIcon);

				RectTransform rt = textIcon.GetComponent<RectTransform>();
				Vector2 cellSize = iconList.ListBody.GridLayoutGroup.cellSize;
				// The grid cell grows to fit the largest tile seen so far: a 100x100 cell and a
				// 120x90 tile give 120x100.
				iconList.ListBody.GridLayoutGroup.cellSize = 
					new Vector2(Mathf.Max(cellSize.x, rt.sizeDelta.x), Mathf.Max(cellSize.y, rt.sizeDelta.y));
			}

			// Once the tiles are added, the grid switches to top-left alignment with 20 pixels of
			// left padding.
			iconList.ListBody.GridLayoutGroup.padding = new RectOffset(20, 0, 20, 20);
			iconList.ListBody.GridLayoutGroup.childAlignment = TextAnchor.UpperLeft;
		}

		protected override void OnPanelUndeploy()
		{
			this.iconList = null;
		}

		public IEnumerator ShowItemIcons()
		{
			// With no tiles there is nothing to reveal, so the skip button is hidden at once.
			if (itemIconList.Count <= 0)
			{
				this.skipButton.gameObject.SetActive(false);
				yield break;
			}

			var token = tokenSource.Token;

			// Seconds between successive tile reveals, kept between min and max.
			float min = 0.18f, max = 0.28f;

			// 20 / Count is integer division, done before scaling. 10 tiles give 2 x 0.28 = 0.56,
			// clamped to 0.28; 30 tiles give 0, clamped to 0.18. So 20 or fewer tiles use 0.28 s
			// and more use 0.18 s.
			float delay = 20 / itemIconList.Count * max;
			delay = Mathf.Clamp(delay, min, max);
			yield return TimeNode.UI.Wait(0.5f, token);
			// All tile coroutines start together, with tile i waiting delay x i, so the reveals
			// are staggered. The skip button hides once every one has finished.
			var observables = this.itemIconList.Select((icon, i) => Observable.FromCoroutine(_ => this.ShowItemIcon(delay * i, i, icon, token)));
			yield return Observable.WhenAll(observables).ToYieldInstruction();
			this.skipButton.gameObject.SetActive(false);
		}

		public IEnumerator ShowItemIcon(float delay, int index, TextIcon itemIcon, CancellationToken token)
		{
			yield return TimeNode.UI.Wait(delay, token);

			var iconTransform = itemIcon.Icon.transform as RectTransform;
			itemIcon.gameObject.SetActive(true);
			itemIcon.Text.gameObject.SetActive(false);
			itemIcon.Icon.gameObject.SetActive(false);

			GameObject particle = null;
			// Under cancellation the particle and sound steps are skipped. The steps after the
			// scale animation still run, so each tile ends visible at scale one with its label.
			if (!token.IsCancellationRequested)
			{
				iconTransform.localScale = Vector2.one;
				particle = Instantiate(AnimationPrefabCache.Instance.ItemParticle, itemIcon.transform).gameObject;
				particle.SetActive(true);
			}

			yield return TimeNode.UI.Wait(0.55f, token);

			if (!token.IsCancellationRequested)
			{
				itemIcon.Icon.gameObject.SetActive(true);
				AudioManager.Instance.PlaySe("se_503", 1f, false);
			}

			yield return iconTransform.Anim().ScaleIn(5 * Vector2.one, 0.3f, CurveUtil.Easing.CubicEaseInOut).ToYieldInstruction(token);

			// A particle is destroyed here only when the reveal was cancelled after the particle
			// was spawned.
			if (token.IsCancellationRequested && particle != null)
			{
				Destroy(particle);
			}
			itemIcon.Text.gameObject.SetActive(true);
			itemIcon.Icon.gameObject.SetActive(true);
			iconTransform.localScale = Vector3.one;

			// From the 12th tile on, every 6th reveal (12, 18, 24 and so on) sets the scroll
			// view's normalized position to 0,0.
			if (!token.IsCancellationRequested
			    && index + 1 >= 12
			    && (index + 1) % 6 == 0)
			{
				this.iconList.ListBody.ScrollRect.normalizedPosition = new Vector2(0, 0);
				yield return null;// 一フレームは更新をまたす
			}
		}
	}
}

/*
 * Builds the shop's product list and wires each product icon to a purchase flow. AddIcon clones
 * the icon prefab, fills it from a ShopItemEntity, sets its click handlers and adds it to the list
 * body under the item id. A click sends in-app billing items through PaymentComponent. EXCHANGE
 * and EXPANSION items go through a gem confirm dialog that calls ExchangeByGem, and
 * EXCHANGE_SCOUT_SCREENS items open an exchange confirm dialog that leads to Exchange. After a
 * server call succeeds and the item's usage has not expired, the code calls
 * shopPageModel.PaymentComp and shows a result dialog deployed through ShopPagePrefabCache.
 */
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using Gemini.Gacha;
using Gemini.Quest;
using Gemini.Resource.Cache;
using Gemini.Shop;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ショップ商品リストViewクラス
    /// </summary>
    public class ShopItemList : ListBase
    {
        /// <summary>
        /// Prefab that AddIcon clones once for every product added to the list.
        /// </summary>
        [SerializeField] private ShopItemIcon shopItemIcon;
        /// <summary>
        /// Dialog content prefab for storage-limit items; the dialog's instance is found by
        /// component and given the clicked item.
        /// </summary>
        [SerializeField] ExpansionLimitMessageDialogContent ExpansionLimitMessageDialogContentPrefab;
        public override string DefaultEmptyText => "商品がありません";

        /// <summary>
        /// Runs every time the list becomes active, so the list reopens at the top; the null check
        /// covers a list body that is not assigned yet.
        /// </summary>
        private void OnEnable()
        {
            if (_listBody != null)
            {
                _listBody.ScrollToTop();
            }
        }

        /// <summary>
        /// The body has no await of its own, so the icon is configured and added before this async
        /// void method returns; only the click handlers run asynchronously later.
        /// </summary>
        public async void AddIcon(ShopItemEntity shopItem, ShopPageModel shopPageModel)
        {
            var icon = Instantiate(shopItemIcon);
            // Only the two exchange shop types show a quantity on the icon.
            if (shopItem.ShopType == SHOP_TYPE.EXCHANGE || shopItem.ShopType == SHOP_TYPE.EXCHANGE_SCOUT_SCREENS)
            {
                icon.IsItemQuantityShow = true;
            }
            icon.Refresh(shopItem);
            
            //枠の追加購入アイテムの場合
            if (shopItem.ItemType == ITEM_TYPE.EXTEND_DEVICE_STORAGE_LIMIT)
            {
                // Only storage-limit expansion items get this extra handler, which opens an
                // informational dialog with an empty OK action.
                icon.OnClickForExpansionLimit = () =>
                {
                    SceneModel.View.ShowMessageDialog("枠購入上限",
                        ExpansionLimitMessageDialogContentPrefab.gameObject,
                        () => { },
                        (p, close) =>
                        {
                            p.GetComponent<ExpansionLimitMessageDialogContent>().Show(shopItem);
                        },
                        null);
                };
            }
            // The handler disables the button first and re-enables it through the timer below,
            // which guards against repeated taps while a dialog is being deployed.
            icon.OnClick = async () =>
                {
                    icon.SwitchButtonState(false);
                    // 課金品の場合
                    if (shopItem.PaymentMethodType == SHOP_PAYMENT_METHOD_TYPE.IN_APP_BILLING)
                    {
                        // The view stays blocked for the whole billing process; both the success
                        // callback and the failure callback clear it.
                        SceneModel.View.Block = true;
                        // 課金処理
                        await PaymentComponent.StartPayment(
                            SceneModel,
                            shopItem,
                            async shopResult =>
                            {
                                // 処理成功時
                                SceneModel.View.Block = false;
                                // A billing purchase always reports a bought count of 1.
                                var param = new PlatformShopResultDialog.ShowParameterType(shopPageModel, "購入完了")
                                {
                                    shopItemEntity = shopItem,
                                    BoughtCount = 1,
                                    ShopResult = shopResult,
                                    OnClickOk = null,
                                };
                                // A result dialog is deployed under this list for each completed
                                // purchase and then shown with the parameters built above.
                                var resultDialog = await SingletonMonoBehaviour<ShopPagePrefabCache>.Instance
                                    .DeployPlatformShopResultDialog(this);
                                resultDialog.Show(param);
                                // 支払い処理終了
                                shopPageModel.PaymentComp();
                            },
                            () =>
                            {
                                // 処理失敗時
                                SceneModel.View.Block = false;
                            });
                    }
                    else
                    {
                        // Non-billing items are routed by shop type.
                        switch (shopItem.ShopType)
                        {
                            case SHOP_TYPE.EXCHANGE:
                            case SHOP_TYPE.EXPANSION:
                                // The gem flow is started directly with a count of 1, so it opens
                                // its own confirm dialog.
                                SetOnOkButtonClickAction(shopPageModel)?.Invoke(shopItem, 1);
                                break;
                            // The scout-screen exchange confirm dialog receives the exchange
                            // purchase delegate as its OK action and supplies the item and count
                            // when it calls it.
                            case SHOP_TYPE.EXCHANGE_SCOUT_SCREENS:
                                // 交換品の場合
                                var confirmDialogParam =
                                        new ExchangeConfirmDialog.ShowParameterType(shopPageModel)
                                        {
                                            shopItemEntity = shopItem,
                                            OnClickOk = SetOnOkButtonClickActionByExchange(shopPageModel)
                                        };
                                var confirmDialog = await SingletonMonoBehaviour<ShopPagePrefabCache>
                                    .Instance.DeployExchangeConfirmDialog(this);
                                confirmDialog.Show(confirmDialogParam);
                                break;
                            // Other shop types return before the timer is created, so their button
                            // stays in the disabled state set above.
                            default:
                                return;
                        }
                    }

                    // The timer is created only after the awaited dialog is deployed and shown, so
                    // the button comes back 0.5 seconds after the dialog opens, not after the user
                    // confirms.
                    Observable
                        .Timer(System.TimeSpan.FromSeconds(0.5))
                        .Subscribe(a => icon.SwitchButtonState(true));
                };

            // Icons are keyed by the item id as a string.
            _listBody.Add(shopItem.Id.ToString(), icon);
        }

        /// <summary>
        /// The returned delegate shows a GemAndExpantionShopDialog in confirm mode (IsConfirm
        /// true). Its OK runs the purchase, and the same dialog type is then reused with IsConfirm
        /// false to show the result.
        /// </summary>
        private System.Action<ShopItemEntity, int> SetOnOkButtonClickAction(ShopPageModel shopPageModel)
        {
            return async (shopItem, countValue) =>
            {
                // The async lambda is wrapped as a plain Action so the dialog can invoke it, and
                // nothing awaits it, so every exception is caught inside.
                var confirmAction = new System.Action(async () =>
                {
                    try
                    {
                        // The gem exchange request sends only the item id.
                        var shopResult =
                            await ServerProvider.Model.Shop.ExchangeByGem(shopItem.Id);
                        //アイテムの受け取り期限チェック
                        if (shopResult.ItemUsageState == ItemUsageState.Expired)
                        {
                            SceneModel.View.ShowMessageDialog(
                                "確認",
                                "アイテムの使用期限が過ぎています。",
                                null);
                            return;
                        }
                        
                        // 支払い処理終了
                        shopPageModel.PaymentComp();

                        var resultDialogParam = new GemAndExpantionShopDialog.ShowParameterType
                        {
                            shopItemEntity = shopItem,
                            OnClickOk = delegate
                            {
                                // The receive state is checked only when the user presses OK on
                                // the result dialog, after the purchase has already completed.
                                if (shopResult.ItemReceiveState == ItemReceiveState.Expired)
                                {
                                    SceneModel.View.ShowMessageDialog(
                                        "確認",
                                        "アイテムの使用期限が過ぎています。",
                                        null);
                                }
                            },
                            IsConfirm = false,
                        };

                        var resultDialog = await SingletonMonoBehaviour<ShopPagePrefabCache>.Instance
                            .DeployGemAndExpantionShopDialog(this);
                        resultDialog.Show(resultDialogParam);
                    }
                    catch (System.Exception ex)
                    {
                        // Failures from the server call or from deploying the dialog go to the
                        // shared exception handler.
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                    }
                });

                var confirmDialogParam =
                    new GemAndExpantionShopDialog.ShowParameterType
                    {
                        shopItemEntity = shopItem,
                        OnClickOk = confirmAction,
                        IsConfirm = true
                    };
                var confirmDialog = await SingletonMonoBehaviour<ShopPagePrefabCache>.Instance
                    .DeployGemAndExpantionShopDialog(this);
                confirmDialog.Show(confirmDialogParam);
            };
        }

        /// <summary>
        /// Same confirm-then-buy structure as the gem flow, but it calls Exchange with the chosen
        /// count and uses ShopConfirmDialog and ShopResultDialog.
        /// </summary>
        private System.Action<ShopItemEntity, int> SetOnOkButtonClickActionByExchange(ShopPageModel shopPageModel)
        {
            return async (shopItem, countValue) =>
            {
                var buyAction = new System.Action(async () =>
                {
                    try
                    {
                        // The count passed in from the confirm dialog is sent to the server with
                        // the item id.
                        var shopResult =
                            await ServerProvider.Model.Shop.Exchange(shopItem.Id, countValue);
                        //アイテムの受け取り期限チェック
                        if (shopResult.ItemUsageState == ItemUsageState.Expired)
                        {
                            SceneModel.View.ShowMessageDialog(
                                "確認",
                                "アイテムの使用期限が過ぎています。",
                                null);
                            return;
                        }

                        // The exchange selection is updated before PaymentComp is called, both
                        // only after the expiry check passes.
                        shopPageModel.SelectExchange(shopItem.ExchangeId);

                        // 支払い処理終了
                        shopPageModel.PaymentComp();

                        // The result parameters are built before the branch, but only the
                        // non-gacha path below uses them.
                        var resultDialogParam =
                            new ShopResultDialog.ShowParameterType(shopPageModel, "交換完了")
                            {
                                shopItemEntity = shopItem,
                                BoughtCount = countValue,
                                ShopResult = shopResult,
                                OnClickOk = delegate
                                {
                                    if (shopResult.ItemReceiveState == ItemReceiveState.Expired)
                                    {
                                        SceneModel.View.ShowMessageDialog(
                                            "確認",
                                            "アイテムの使用期限が過ぎています。",
                                            null);
                                    }
                                }
                            };
                        //即時使用の処理(ガチャの場合は演出を表示)
                        if (shopItem.UseNow && shopItem.ItemType == ITEM_TYPE.GACHA)
                        {
                            var drawResultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>
                                .Instance.DeployGachaResultDialog(this);
                            // No-op close callback for the gacha result dialog.
                            System.Action onClose = () => { return; };
                            drawResultDialog.Show(new GachaResultDialog.ShowParameterType()
                            {
                                OnClose = onClose,
                                DrawResult = shopResult.GachaResult,
                                DrawCount = shopItem.Quantity
                            });
                        }
                        else
                        {
                            var resultDialog = await SingletonMonoBehaviour<ShopPagePrefabCache>.Instance
                                .DeployShopResultDialog(this);
                            resultDialog.Show(resultDialogParam);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                    }
                });
                // The confirm title depends on whether the item is used at once or only exchanged.
                string title = shopItem.UseNow ? "使用確認" : "交換確認";
                var confirmDialogParam =
                    new ShopConfirmDialog.ShowParameterType(shopPageModel, title)
                    {
                        shopItemEntity = shopItem,
                        BoughtCount = countValue,
                        OnClickOk = buyAction
                    };
                var confirmDialog = await SingletonMonoBehaviour<ShopPagePrefabCache>.Instance
                    .DeployShopConfirmDialog(this);
                confirmDialog.Show(confirmDialogParam);
            };
        }

        /// <summary>
        /// Draws from the gacha with GachaPageModel's current Payment and the given count. On an
        /// expired usage state it shows the message and returns before deploying the gacha result
        /// dialog.
        /// </summary>
        private async Task GachaDrawAsync(int drawCount)
        {
            var gachaPageModel = SceneModel.FindModel<GachaPageModel>();
            var result =
                await gachaPageModel.DrawGachaAsync(gachaPageModel.Payment, drawCount);
            //アイテムの受け取り期限チェック
            if (result.ItemUsageState == ItemUsageState.Expired)
            {
                SceneModel.View.ShowMessageDialog(
                    "確認",
                    "アイテムの使用期限が過ぎています。",
                    null);
                return;
            }

            var drawResultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance
                .DeployGachaResultDialog(this);
            System.Action onClose = () => { return; };
        }
    }
}

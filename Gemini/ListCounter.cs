/*
 * Shows a current and maximum count and turns its plus button into a purchase of one more unit
 * slot paid in gems. A click reads the purchase limits from the limit service and loads the
 * cheapest expansion item. If no purchases remain, a limit dialog shows that item. Otherwise a
 * confirm dialog opens, and its yes callback checks the gem balance: when gems are short it offers
 * the shop, and when they suffice it exchanges the gems on the server and opens a result dialog.
 * Dismissing that dialog rewrites maxText and reloads the home parameters.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using ExpansionLimitMessageDialogContent = Gemini.ExpansionLimitMessageDialogContent;
using GemAndExpantionShopDialog = Gemini.Shop.GemAndExpantionShopDialog;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;

namespace Gemini
{
    /// <summary>
    /// フッターなどに入れるGrid要素数カウンター
    /// </summary>
    public class ListCounter : DeployableComponentBase
    {
        /// <summary>
        /// The button whose click handler OnDeploy wires to the purchase flow; PlusButton exposes
        /// it so callers can change it, for example to hide it.
        /// </summary>
        [SerializeField]
        private Button plusButton;
        public Button PlusButton { get { return plusButton; } }
        [SerializeField]
        private Text label;
        public Text Label { get { return label; } }
        [SerializeField]
        private Text currentText;
        [SerializeField]
        private Text maxText;
        /// <summary>
        /// Prefab used as the body of the limit dialog; the ExpansionLimitMessageDialogContent on
        /// the deployed copy gets the loaded shop item through Show.
        /// </summary>
        [SerializeField]
        private ExpansionLimitMessageDialogContent ExpansionLimitMessageDialogContentPrefab;

        /// <summary>
        /// Backing value for Current; the setter writes it to currentText each time, so Current =
        /// 12 shows "12".
        /// </summary>
        private int _current;
        public int Current
        {
            get { return _current; }
            set
            {
                _current = value;
                currentText.text = _current.ToString();
            }
        }

        /// <summary>
        /// Backing value for Max. The post-purchase callback writes maxText directly, so _max keeps
        /// the last value assigned through Max even after the label changes.
        /// </summary>
        private int _max;
        public int Max
        {
            get { return _max; }
            set
            {
                _max = value;
                maxText.text = _max.ToString();
            }
        }

        /// <summary>
        /// Only registers the click handler and awaits nothing, so deploying finishes at once;
        /// deployer and layoutOption are not read.
        /// </summary>
        public override Task OnDeploy(
            IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // All purchase steps run inside the handler with their own catch, because exceptions
            // from async lambdas would otherwise go unhandled.
            plusButton.OnClick(async _ =>
            {
                try
                {
                    // UnitCountPurchaseLimit is compared with UnitCountLimitByPurchase; for
                    // example a purchase limit of 5 with 5 already bought takes the limit dialog
                    // branch below.
                    var maxLimit = GeServerAgent.Model.Service.LimitInfoService.Instance.LimitInfo.UnitCountPurchaseLimit;
                    var currentLimit = GeServerAgent.Model.Service.LimitInfoService.Instance.LimitInfo.UnitCountLimitByPurchase;

                    // The cheapest item is loaded before the limit check, because the limit dialog
                    // also shows it.
                    var shopItem = await GeServerAgent.ServerProvider.Model.Shop.LoadCheapestUnitExpansionItem();

                    // 購入できる上限数を超えていた場合
                    if (maxLimit <= currentLimit)
                    {
                        // 購入枠拡張要素部分のDialog
                        SceneModel.View.ShowMessageDialog(
                            "枠購入上限",
                            ExpansionLimitMessageDialogContentPrefab.gameObject,
                            () => { },
                            (p, close) => p.GetComponent<ExpansionLimitMessageDialogContent>().Show(shopItem));
                        // Returning here means no confirm dialog opens once purchases are used up.
                        return;
                    }

                    // Runs after the player confirms; async void is wrapped in its own try because
                    // the dialog callback cannot await it.
                    void OnClickYesCallback()
                    {
                        // Declared async void so the synchronous OnClickOk callback can start it.
                        async void InExcute()
                        {
                            try
                            {
                                // ジェム足りない場合は即終了
                                var money = GeServerAgent.ServerProvider.Model.Money.GetMoneyEntity();
                                // The gem balance is checked on the client before exchanging; when
                                // it is short the player is offered the shop and nothing is
                                // bought.
                                if (money.TotalGems < shopItem.Price)
                                {
                                    // The yes action moves to the shop and the no action does
                                    // nothing, so declining leaves the player on the current
                                    // screen.
                                    SceneModel.View.ShowConfirmDialog(
                                        "確認",
                                        "冥霊石が足りません。ショップで購入しますか？",
                                        () =>
                                        {
                                            async void ShopAction()
                                            {
                                                // The shop tab is set before loading the scene so
                                                // the shop opens on that tab.
                                                SceneModel.FindModel<ShopPageModel>().InitialShopTabType = global::ShopTabType.Point;
                                                // 画面遷移して終了
                                                await SceneModel.Loader.Load(SceneFlag.Shop);
                                            }

                                            // Started without await because the confirm dialog's
                                            // callback is synchronous.
                                            ShopAction();
                                        },
                                        () => { });
                                    // Skips the exchange, so no gems are spent when the balance
                                    // check fails.
                                    return;
                                }

                                // The exchange is awaited before the result dialog, so a failed
                                // purchase goes to the handler and shows no success dialog.
                                await GeServerAgent.ServerProvider.Model.Shop.ExchangeByGem(shopItem.Id);

                                // 購入成功時のgem確認表示
                                var resultDialogParam = new GemAndExpantionShopDialog.ShowParameterType()
                                {
                                    shopItemEntity = shopItem,
                                    IsConfirm = false,
                                    OnClickOk = async () =>
                                    {
                                        // 拡張後の上限数を表示し、ホームのパラメータを再読み込み
                                        maxText.text = GeServerAgent.Model.Service.LimitInfoService.Instance.LimitInfo.UnitCountLimit.ToString();
                                        // maxText gets the new total from UnitCountLimit, which is
                                        // a different value from the UnitCountPurchaseLimit read
                                        // at the start.
                                        await SceneModel.FindModel<HomeModel>()?.ReloadParameterAsync();
                                    },
                                };
                                // シーンでなんでもいいのでそんざいするオブジェクトに紐付け（シーンのオブジェクトなら、居れば一番いい）
                                var resultDialog = await ShopPagePrefabCache.Instance.DeployGemAndExpantionShopDialog(this);
                                // The same dialog type serves as the result view here because
                                // IsConfirm is false, so it shows the outcome instead of asking.
                                resultDialog.Show(resultDialogParam);
                            }
                            catch (System.Exception ex)
                            {
                                ExceptionHandler.Instance.Handle(ex);
                            }
                        }
                        // Not awaited, so OnClickYesCallback returns to the dialog at once while
                        // the purchase continues.
                        InExcute();
                    }

                    // 購入確認ダイアログ
                    var confirmDialogParam = new GemAndExpantionShopDialog.ShowParameterType()
                    {
                        shopItemEntity = shopItem,
                        OnClickOk = OnClickYesCallback,
                        IsConfirm = true,
                    };

                    // シーンでなんでもいいのでそんざいするオブジェクトに紐付け（シーンのオブジェクトなら、居れば一番いい）
                    var confirmDialog = await ShopPagePrefabCache.Instance.DeployGemAndExpantionShopDialog(this);
                    // IsConfirm is true, so this dialog asks first, and only its OK path reaches
                    // OnClickYesCallback.
                    confirmDialog.Show(confirmDialogParam);
                }
                catch (System.Exception ex)
                {
                    // Catches failures from reading the limits, loading the item, or deploying the
                    // dialog; exceptions inside InExcute are handled by its own catch.
                    ExceptionHandler.Instance.Handle(ex);
                }
            });
            // The handler runs later, on each click, so OnDeploy has nothing left to await.
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}

/*
 * Holds the shop page's opening choices (tab, exchange type and exchange id) and two UniRx event
 * streams. PaymentComp and SelectExchange push values into private subjects. Listeners see those
 * subjects only as read-only IObservable, so they can subscribe but cannot send values themselves.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using Gemini.Shop;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// ショップページのモデル。開くときのタブと交換所、購入完了・交換所選択の通知を持つ。
    /// </summary>
    public partial class ShopPageModel : PageModelBase
    {
        public ShopPageTabMenuModel TabMenu { get; } = new ShopPageTabMenuModel();

        public ShopTabType InitialShopTabType { get; set; }

        public ExchangeType InitialShopExchangeType { get; set; }

        public long? InitialShopExchangeId { get; set; }

        /// <summary>
        /// 交換所の種類の切り替え。null は無視される。
        /// </summary>
        public ReactiveProperty<ExchangeType?> changeExchangeType = new ReactiveProperty<ExchangeType?>();

        private Subject<Unit> _paymentComp = new Subject<Unit>();

        /// <summary>
        /// A plain Subject sends only to the subscribers it has at that moment and keeps no value,
        /// so a listener that subscribes after PaymentComp misses that completion.
        /// </summary>
        public IObservable<Unit> OnPaymentComp => _paymentComp;

        private Subject<long> _selectExchange = new Subject<long>();

        public IObservable<long> OnSelectExchange => _selectExchange;

        /// <summary>
        /// 表示中のタブを記録する。ページを出るまで次に開くときのタブになる。
        /// </summary>
        public void ChangeTabType(ShopTabType tabType)
        {
            InitialShopTabType = tabType;
        }

        public void PaymentComp()
        {
            _paymentComp.OnNext(Unit.Default);
        }

        public void SelectExchange(long exchangeId)
        {
            _selectExchange.OnNext(exchangeId);
        }

        /// <summary>
        /// Initialize and Finalize do nothing here, so the Initial values and the subjects stay
        /// exactly as they were last written.
        /// </summary>
        public override void Initialize(SceneModel model)
        {
        }

        public override void Finalize(SceneModel model)
        {
        }
    }
}

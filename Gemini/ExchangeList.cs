/*
 * Turns a list of exchanges into icons in the inherited list body, highest display priority first.
 * Clicking an icon records that exchange as selected on the shop page model, then passes its
 * description, destination page, id and end time to the caller's callback.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using UnityEngine;

namespace Gemini
{
    public class ExchangeList : ListBase
    {
        [SerializeField] private ExchangeIcon exchangeIcon;

        public override string DefaultEmptyText
        {
            get { return "利用可能な交換所がありません"; }
        }

        protected override Vector2 ListSpacing
        {
            get { return new Vector2(10, 10); }
        }

        protected override RectOffset ListPadding
        {
            get { return new RectOffset(18, 18, 18, 18); }
        }

        public void SetIcon(List<ExchangeEntity> exchanges, ShopPageModel shopPageModel, Action<string, DestinationPageType, long, DateTime> exchangeUpdateUi)
        {
            // Sorts the caller's own list in place, in descending order: priorities 1, 5, 3 end up
            // as 5, 3, 1.
            exchanges.Sort((a, b) => b.DisplayPriority - a.DisplayPriority);

            foreach (var exchange in exchanges)
            {
                var icon = Instantiate(exchangeIcon);
                icon.Initialize(exchange, () =>
                {
                    // Selection is recorded before the callback runs, and literal backslash-n
                    // pairs in the description become real line breaks.
                    shopPageModel.SelectExchange(exchange.Id);
                    exchangeUpdateUi(
                        exchange.Description.Replace("\\n", "\n"),
                        exchange.DestinationPageType,
                        exchange.Id,
                        exchange.EndAt
                    );
                });
                _listBody.Add(exchange.Id.ToString(), icon);
            }
        }
    }
}

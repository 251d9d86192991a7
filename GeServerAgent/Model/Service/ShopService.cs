using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The shop and the exchanges. Products come from the master "shop_item" (shop_item_id,
    /// shop_type, item_type, item_id, quantity, plus_value, payment_method_type, price,
    /// limit_quantity, count_reset_type, exchange_id, required_item_type, required_item_id,
    /// use_now, start_at, end_at), exchanges from "exchange" (exchange_id, shop_type,
    /// exchange_type, banner_resource_id, description, destination_page_type, display_priority,
    /// end_at, item_type, item_id, quantity); what the player bought from the player's
    /// "shop_purchases" section (shop_item_id, bought_count).
    ///
    /// Buying with in-game currency or items goes to the game server. A purchase with the
    /// platform's points is settled by the platform: the game only registers the payment and then
    /// asks the game server for its result, which it gives only for a settled payment.
    /// </summary>
    public partial class ShopService
    {
        public static ShopService Instance { get; } = new ShopService();

        /// <summary>Item types whose copies differ by plus value, which the shop shows.</summary>
        public static readonly List<ItemType> UsePlusValueItemTypeList = new List<ItemType> { ItemType.Accessory };

        /// <summary>The shop's products open now (exchange goods left out), after the server's purchase counts are taken in.</summary>
        public async Task<List<ShopItemEntity>> LoadShopItems()
        {
            await ApiClient.Post("shop/load");
            return OpenProducts().Where(r => r.GetLong("exchange_id") == 0).Select(MakeShopItem).ToList();
        }

        /// <summary>The goods of one exchange open now.</summary>
        public async Task<List<ShopItemEntity>> LoadExchangeItems(long exchangeId)
        {
            await ApiClient.Post("shop/load");
            return OpenProducts().Where(r => r.GetLong("exchange_id") == exchangeId).Select(MakeShopItem).ToList();
        }

        /// <summary>The exchanges open now, by display priority.</summary>
        public List<ExchangeEntity> GetExchanges()
        {
            return MasterData.GetRows("exchange").Where(r => r.IsOpen()).OrderBy(r => r.GetInt("display_priority")).Select(r => new ExchangeEntity
            {
                Id = r.GetLong("exchange_id"),
                ShopType = r.GetInt("shop_type"),
                ExchangeType = r.GetEnum<ExchangeType>("exchange_type"),
                BannerResourceId = r.GetString("banner_resource_id"),
                Description = r.GetString("description"),
                DestinationPageType = r.GetEnum<DestinationPageType>("destination_page_type"),
                DisplayPriority = r.GetInt("display_priority"),
                EndAt = r.GetTime("end_at") ?? System.DateTime.MaxValue,
                ItemType = r.GetEnum<ItemType>("item_type"),
                SubId = r.GetLong("item_id"),
                Quantity = r.GetInt("quantity"),
            }).ToList();
        }

        /// <summary>The cheapest product of the expansion shop that widens the unit box.</summary>
        public async Task<ShopItemEntity> LoadCheapestUnitExpansionItem()
        {
            var items = await LoadShopItems();
            return items.Where(i => i.ShopType == (int)ShopType.Expansion && i.ItemType == ItemType.Expansion)
                .OrderBy(i => i.Price).FirstOrDefault();
        }

        /// <summary>Buys one of a product with gems ("shop/exchange_by_gem").</summary>
        public async Task<ShopResultEntity> ExchangeByGem(long shopItemId)
        {
            return ReadResult(await ApiClient.Post("shop/exchange_by_gem", new Dictionary<string, string>
            {
                { "shop_item_id", shopItemId.ToString() },
            }));
        }

        /// <summary>Exchanges items for count of an exchange's goods ("shop/exchange").</summary>
        public async Task<ShopResultEntity> Exchange(long shopItemId, int count)
        {
            return ReadResult(await ApiClient.Post("shop/exchange", new Dictionary<string, string>
            {
                { "shop_item_id", shopItemId.ToString() },
                { "count", count.ToString() },
            }));
        }

        /// <summary>Tells the game server of a payment the platform opened ("shop/register_payment").</summary>
        public async Task RegisterPaymentId(string paymentId, long itemPriceId, string name, int price, int count)
        {
            await ApiClient.Post("shop/register_payment", new Dictionary<string, string>
            {
                { "payment_id", paymentId },
                { "shop_item_id", itemPriceId.ToString() },
                { "name", name },
                { "price", price.ToString() },
                { "count", count.ToString() },
            });
        }

        /// <summary>The result of a platform payment ("shop/payment_result"); the server refuses while it is not settled.</summary>
        public async Task<ShopResultEntity> PaymentResult(string paymentId)
        {
            return ReadResult(await ApiClient.Post("shop/payment_result", new Dictionary<string, string>
            {
                { "payment_id", paymentId },
            }));
        }

        /// <summary>Tells the server the player has seen the products newly released to them ("shop/update_purchase_condition").</summary>
        public async Task UpdatePurchaseCondition()
        {
            await ApiClient.Post("shop/update_purchase_condition");
        }

        static IEnumerable<DataRecord> OpenProducts()
        {
            return MasterData.GetRows("shop_item").Where(r => r.IsOpen());
        }

        static ShopItemEntity MakeShopItem(DataRecord r)
        {
            var itemType = r.GetEnum<ItemType>("item_type");
            var id = r.GetLong("shop_item_id");
            var master = ItemService.Instance.GetItem(itemType, r.GetLong("item_id"), r.GetInt("plus_value"));
            var purchase = ItemRecords.Section("shop_purchases").FirstOrDefault(p => p.GetLong("shop_item_id") == id);
            var entity = new ShopItemEntity
            {
                Id = id,
                ShopType = r.GetInt("shop_type"),
                ItemType = itemType,
                SubId = r.GetLong("item_id"),
                Quantity = r.GetInt("quantity"),
                PlusValue = r.GetInt("plus_value"),
                ItemName = master?.Name,
                Description = master?.Description,
                ResourceId = master?.ResourceId,
                PaymentMethodType = r.GetEnum<ShopPaymentMethodType>("payment_method_type"),
                Price = r.GetInt("price"),
                CountResetType = r.GetEnum<CountResetType>("count_reset_type"),
                LimitQuantity = r.GetInt("limit_quantity"),
                BoughtCount = purchase?.GetInt("bought_count") ?? 0,
                PossessionQuantity = master?.Quantity ?? 0,
                UseNow = r.GetBool("use_now"),
                ExchangeId = r.GetLong("exchange_id"),
            };
            if (entity.ExchangeId != 0)
            {
                var exchange = MasterData.GetRows("exchange").FirstOrDefault(e => e.GetLong("exchange_id") == entity.ExchangeId);
                entity.ExchangeType = exchange?.GetEnum<ExchangeType>("exchange_type") ?? default(ExchangeType);
                var requiredType = r.GetEnum<ItemType>("required_item_type");
                entity.RequiredItems.Add(new RequiredItemEntity
                {
                    RequiredItemType = requiredType,
                    RequiredSubId = r.GetLong("required_item_id"),
                    Price = entity.Price,
                    PossessionQuantity = ItemService.Instance.GetItem(requiredType, r.GetLong("required_item_id"))?.Quantity ?? 0,
                });
            }
            return entity;
        }

        static ShopResultEntity ReadResult(JToken data)
        {
            return new ShopResultEntity
            {
                BeforeQuantity = data.Value<long>("before_quantity"),
                AfterQuantity = data.Value<long>("after_quantity"),
                ItemUsageState = (ItemUsageState)data.Value<int>("item_usage_state"),
                ItemReceiveState = (ItemReceiveState)data.Value<int>("item_receive_state"),
                GachaResult = data["gacha_result"] is JObject gacha ? GachaService.ReadDrawResult(gacha) : null,
            };
        }
    }
}

/*
 * Builds the gacha screens' models by joining the gacha master tables with the player's gacha
 * sections and item holdings, and sends draws, box moves and pick-up choices to the game server.
 * Every load method first awaits "gacha/load" and only then reads the player's sections, so what
 * it returns follows that call. The shared helpers do the joining: Payments chooses the payments a
 * gacha offers now and whether each can be paid, MakeView shapes a gacha's banner, MakeTicketGacha
 * shapes a held ticket, MakeBox rebuilds a box gacha's state, and ReadDrawResult shapes the
 * server's draw reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The gachas. Masters: "gacha" (gacha_id, name, gacha_type, tab_type, tab_type2,
    /// menu_resource_id, banner_resource_id, warning_text, single_button_resource_id,
    /// multiple_button_resource_id, gacha_step_up_id, box_resettable_timing, is_tutorial, start_at,
    /// end_at), "gacha_page" (gacha_id, priority, resource_id, unit_id: the banner pager's pages),
    /// "gacha_payment" (payment_id, gacha_id, payment_method_type,
    /// item_type, item_id, price, draw_count, step, guaranteed_rarity, shop_item_id),
    /// "gacha_content" (gacha_id, rarity, weight, unit_id, item_type, item_id, quantity, is_pickup)
    /// and "gacha_box" (gacha_id, box_content_id, name, detail_id, item_type, item_id, quantity,
    /// contained_quantity, is_featured, display_priority). The player's sections: "gacha_steps"
    /// (gacha_step_up_id, current_step), "gacha_boxes" (gacha_id, box_content_id: the box drawn
    /// from), "gacha_box_draws" (gacha_id, detail_id, acquired_quantity), "gacha_pickups"
    /// (gacha_id, unit_id) and "gacha_failed_tickets" (item_id).
    ///
    /// A draw is made by the game server, which takes the payment and hands out what was drawn.
    /// A draw paid with the platform's points first needs a settled platform payment.
    /// </summary>
    public partial class GachaService
    {
        public static GachaService Instance { get; } = new GachaService();

        /// <summary>The gachas open now and the player's gacha tickets, after the server's state is taken in ("gacha/load").</summary>
        public async Task<CurrentGachaEntity> LoadCurrentGacha()
        {
            await ApiClient.Post("gacha/load");
            // Tutorial gachas are left out here; they are drawn only through DrawTutorialGacha.
            var gachas = MasterData.GetRows("gacha").Where(r => r.IsOpen() && !r.GetBool("is_tutorial")).ToList();
            // Payments is lazy, so ToList fixes the payments and their CanPlay once, and both
            // ticket lists below share them.
            var payments = gachas.SelectMany(g => Payments(g.GetLong("gacha_id"))).ToList();
            // Each ticket payment gives its own entry, so a ticket taken by two payments of open
            // gachas appears twice; a ticket held at 0 is dropped.
            return new CurrentGachaEntity
            {
                Gachas = gachas.Select(MakeView).ToList(),
                TicketGachas = payments.Where(p => p.PaymentMethodType == GachaPaymentMethodType.Ticket)
                    .Select(p => MakeTicketGacha(p.SubId, p)).Where(t => t.PossessionQuantity > 0).ToList(),
                FailedGachaTickets = ItemRecords.Section("gacha_failed_tickets")
                    .Select(r => MakeTicketGacha(r.GetLong("item_id"), payments.FirstOrDefault(p => p.PaymentMethodType == GachaPaymentMethodType.Ticket && p.SubId == r.GetLong("item_id"))))
                    .ToList(),
            };
        }

        /// <summary>The player's progress through a step-up gacha, with the payment of each step.</summary>
        public async Task<GachaStepUpEntity> LoadCurrentStepGacha(long gachaStepUpId)
        {
            await ApiClient.Post("gacha/load");
            // First throws InvalidOperationException when no gacha has this step-up id.
            var gacha = MasterData.GetRows("gacha").First(r => r.GetLong("gacha_step_up_id") == gachaStepUpId);
            // Payments keeps only payments of step 0 and of the player's current step, so this is
            // not the whole ladder.
            var steps = Payments(gacha.GetLong("gacha_id")).ToList();
            // No record means the player has not drawn yet, and the step is taken as 1.
            var state = ItemRecords.Section("gacha_steps").FirstOrDefault(r => r.GetLong("gacha_step_up_id") == gachaStepUpId);
            // MaxStep reads the unfiltered payment rows, so with steps 1 to 3 it is 3 even while
            // GachaPayments holds only step 2; Max throws when the gacha has no payment rows.
            return new GachaStepUpEntity
            {
                GachaStepUpId = gachaStepUpId,
                CurrentStep = state?.GetInt("current_step") ?? 1,
                MaxStep = MasterData.GetRows("gacha_payment").Where(r => r.GetLong("gacha_id") == gacha.GetLong("gacha_id")).Max(r => r.GetInt("step")),
                ButtonResourceId = gacha.GetString("menu_resource_id"),
                GachaPayments = steps,
            };
        }

        /// <summary>What the gacha of a payment can give, one band per rarity, highest first.</summary>
        public async Task<List<GachaLineupEntity>> LoadCurrentGachaLineup(long paymentId)
        {
            await ApiClient.Post("gacha/load");
            // First throws when the payment id is not in the master.
            var gachaId = MasterData.GetRows("gacha_payment").First(r => r.GetLong("payment_id") == paymentId).GetLong("gacha_id");
            var contents = MasterData.GetRows("gacha_content").Where(r => r.GetLong("gacha_id") == gachaId).ToList();
            // A float total makes the division below fractional instead of integer division.
            var total = (float)contents.Sum(r => r.GetInt("weight"));
            // Bands follow the Rarity enum's values, highest first; each band's probability is its
            // weight share, e.g. weights 3 and 97 give 0.03 and 0.97, and a zero total gives 0
            // instead of dividing by zero. Rows with a unit_id count as units, the rest as items,
            // and items the item master lacks are dropped.
            return contents.GroupBy(r => r.GetEnum<Rarity>("rarity")).OrderByDescending(g => g.Key).Select(g => new GachaLineupEntity
            {
                RateName = g.Key.ToString(),
                DisplayRarity = g.Key,
                Probability = total > 0 ? g.Sum(r => r.GetInt("weight")) / total : 0,
                UnitIdList = g.Where(r => r.Has("unit_id")).Select(r => r.GetLong("unit_id")).ToList(),
                PickUpUnitIdList = g.Where(r => r.Has("unit_id") && r.GetBool("is_pickup")).Select(r => r.GetLong("unit_id")).ToList(),
                ItemEntityList = g.Where(r => !r.Has("unit_id"))
                    .Select(r => ItemService.Instance.GetMasterItem(r.GetEnum<ItemType>("item_type"), r.GetLong("item_id"), r.GetInt("quantity")))
                    .Where(i => i != null).ToList(),
            }).ToList();
        }

        /// <summary>The player's box gacha ("gacha/load").</summary>
        public async Task<CurrentGachaBoxEntity> LoadCurrentGachaBox(long gachaId)
        {
            await ApiClient.Post("gacha/load");
            // The box is rebuilt from the player's sections read just above.
            return MakeBox(gachaId);
        }

        /// <summary>Moves on to the next box ("gacha/box_progress"); the server refuses while the box may not be reset.</summary>
        public async Task<CurrentGachaBoxEntity> GachaBoxProgress(long gachaId)
        {
            // The box is rebuilt from the player's sections after the call, whether or not the
            // server moved it on.
            await ApiClient.Post("gacha/box_progress", new Dictionary<string, string> { { "gacha_id", gachaId.ToString() } });
            return MakeBox(gachaId);
        }

        /// <summary>The unit the player chose as the pick-up of a gacha (unit 0 while none is chosen).</summary>
        public async Task<CurrentGachaChoosePickupUnitEntity> LoadChoosePickup(long gachaId)
        {
            await ApiClient.Post("gacha/load");
            // Unit 0 stands for no pick-up chosen yet.
            var chosen = ItemRecords.Section("gacha_pickups").FirstOrDefault(r => r.GetLong("gacha_id") == gachaId);
            return new CurrentGachaChoosePickupUnitEntity { gachaId = gachaId, unitId = chosen?.GetLong("unit_id") ?? 0 };
        }

        /// <summary>The units the player may choose as the pick-up of a gacha: its pick-up units.</summary>
        public async Task<List<CurrentGachaChoosePickupUnitEntity>> LoadChoosePickupUnitList(long gachaId)
        {
            await ApiClient.Post("gacha/load");
            return MasterData.GetRows("gacha_content")
                .Where(r => r.GetLong("gacha_id") == gachaId && r.Has("unit_id") && r.GetBool("is_pickup"))
                .Select(r => new CurrentGachaChoosePickupUnitEntity { gachaId = gachaId, unitId = r.GetLong("unit_id") })
                .ToList();
        }

        /// <summary>Chooses the pick-up unit of a gacha ("gacha/choose_pickup").</summary>
        public async Task<CurrentGachaChoosePickupUnitEntity> ChoosePickupUnit(long gachaId, long unitId)
        {
            // Both ids go as invariant-free ToString text, the same way as the other posts of this
            // class.
            var data = await ApiClient.Post("gacha/choose_pickup", new Dictionary<string, string>
            {
                { "gacha_id", gachaId.ToString() },
                { "unit_id", unitId.ToString() },
            });
            // The unit is taken from the server's reply, not from the unitId asked for.
            return new CurrentGachaChoosePickupUnitEntity { gachaId = gachaId, unitId = data.Value<long>("unit_id") };
        }

        /// <summary>Draws drawCount times with a payment ("gacha/draw").</summary>
        public async Task<GachaDrawResultEntity> DrawGacha(GachaPaymentEntity payment, int drawCount, long? unitId = null, long? gachaStepUpId = null)
        {
            // The payment and count are always sent; the keys below are added only when given, so
            // the server sees them as absent rather than empty.
            var parameters = new Dictionary<string, string>
            {
                { "payment_id", payment.PaymentId.ToString() },
                { "draw_count", drawCount.ToString() },
            };
            if (unitId.HasValue)
            {
                parameters["unit_id"] = unitId.Value.ToString();
            }
            if (gachaStepUpId.HasValue)
            {
                parameters["gacha_step_up_id"] = gachaStepUpId.Value.ToString();
            }
            // ReadDrawResult does not know the payment, so it is set afterwards for the caller
            // that shows the result.
            var result = ReadDrawResult((JObject)await ApiClient.Post("gacha/draw", parameters));
            result.Payment = payment;
            return result;
        }

        /// <summary>The tutorial's free draw ("gacha/draw_tutorial"), which the server gives once.</summary>
        public async Task<GachaDrawResultEntity> DrawTutorialGacha()
        {
            return ReadDrawResult((JObject)await ApiClient.Post("gacha/draw_tutorial"));
        }

        /// <summary>Whether a platform payment for this payment's product is still unsettled ("gacha/check_waiting_payment").</summary>
        public async Task<bool> CheckWaitingPayment(GachaPaymentEntity payment)
        {
            // A payment with no shop item sends shop item id 0.
            var data = await ApiClient.Post("gacha/check_waiting_payment", new Dictionary<string, string>
            {
                { "shop_item_id", (payment.ItemPrice?.Id ?? 0).ToString() },
            });
            // True while the server reports the platform payment unsettled; a draw with the
            // platform's points should wait for false.
            return data.Value<bool>("waiting");
        }

        /// <summary>
        /// Shapes "gacha/draw" and "gacha/draw_tutorial" replies: missing arrays become empty
        /// lists, absent numbers become 0, and an item_type given by name is parsed to ItemType,
        /// where an unknown name makes Enum.Parse throw.
        /// </summary>
        internal static GachaDrawResultEntity ReadDrawResult(JObject data)
        {
            return new GachaDrawResultEntity
            {
                ItemUsageState = (ItemUsageState)data.Value<int>("item_usage_state"),
                ResultItems = (data["result_items"] as JArray ?? new JArray()).Select(i => new GachaDrawResultEntity.ResultItem
                {
                    UnitId = i.Value<long?>("unit_id"),
                    ItemType = i["item_type"] == null || i["item_type"].Type == JTokenType.Null ? (ItemType?)null : (ItemType)System.Enum.Parse(typeof(ItemType), i.Value<string>("item_type")),
                    ItemId = i.Value<long?>("item_id"),
                    Quantity = i.Value<int?>("quantity"),
                    PlusValue = i.Value<int?>("plus_value") ?? 0,
                }).ToList(),
                NewUnitIds = (data["new_unit_ids"] as JArray ?? new JArray()).Values<long>().ToList(),
                GainedRainbowCoin = data.Value<int?>("gained_rainbow_coin") ?? 0,
                RewardId = data.Value<long?>("reward_id") ?? 0,
            };
        }

        static GachaViewEntity MakeView(DataRecord r)
        {
            // The gacha id serves as both the view setting id and the gacha id.
            var gachaId = r.GetLong("gacha_id");
            // Pages are sorted by priority for the banner pager, and a page with no unit_id has a
            // null UnitId.
            return new GachaViewEntity
            {
                GachaViewSettingId = gachaId,
                GachaId = gachaId,
                GachaType = r.GetEnum<GachaType>("gacha_type"),
                GachaTabType = r.GetEnum<GachaTabType>("tab_type"),
                GachaTabType2 = r.GetEnum<GachaTabType2>("tab_type2"),
                MenuResourceId = r.GetString("menu_resource_id"),
                BannerResourceId = r.GetString("banner_resource_id"),
                WarningText = r.GetString("warning_text"),
                Pages = MasterData.GetRows("gacha_page").Where(p => p.GetLong("gacha_id") == gachaId).OrderBy(p => p.GetInt("priority")).Select(p => new GachaPageEntity
                {
                    Priority = p.GetInt("priority"),
                    ResourceId = p.GetString("resource_id"),
                    UnitId = p.GetNullableLong("unit_id"),
                }).ToList(),
                SingleButtonResourceId = r.GetString("single_button_resource_id"),
                MultipleButtonResourceId = r.GetString("multiple_button_resource_id"),
                GachaPayment = Payments(gachaId).ToList(),
                GachaStepUpId = r.GetLong("gacha_step_up_id"),
            };
        }

        /// <summary>The payments of a gacha; a step-up gacha offers only the payment of the player's step.</summary>
        static IEnumerable<GachaPaymentEntity> Payments(long gachaId)
        {
            // First throws for an unknown gacha; the row also gives the name copied onto each
            // payment and its shop item.
            var gacha = MasterData.GetRows("gacha").First(r => r.GetLong("gacha_id") == gachaId);
            var rows = MasterData.GetRows("gacha_payment").Where(r => r.GetLong("gacha_id") == gachaId);
            // The query is deferred, so held quantities and the current step are read each time
            // the result is enumerated.
            return rows.Select(r =>
            {
                // GuaranteedRarity stays null when the row has none.
                var payment = new GachaPaymentEntity
                {
                    PaymentId = r.GetLong("payment_id"),
                    GachaId = gachaId,
                    GachaName = gacha.GetString("name"),
                    PaymentMethodType = r.GetEnum<GachaPaymentMethodType>("payment_method_type"),
                    ItemType = r.GetEnum<ItemType>("item_type"),
                    SubId = r.GetLong("item_id"),
                    Price = r.GetInt("price"),
                    DrawCount = r.GetInt("draw_count"),
                    GuaranteedRarity = r.GetNullableEnum<Rarity>("guaranteed_rarity"),
                };
                // A payment tied to a shop item is bought through the shop; a missing shop row
                // leaves ItemPrice null.
                if (r.Has("shop_item_id"))
                {
                    var shopItem = MasterData.GetRows("shop_item").FirstOrDefault(s => s.GetLong("shop_item_id") == r.GetLong("shop_item_id"));
                    payment.ItemPrice = shopItem == null ? null : new Entity.ViewModel.Shop.ShopItemEntity
                    {
                        Id = shopItem.GetLong("shop_item_id"),
                        ShopType = shopItem.GetInt("shop_type"),
                        ItemType = shopItem.GetEnum<ItemType>("item_type"),
                        SubId = shopItem.GetLong("item_id"),
                        Quantity = shopItem.GetInt("quantity"),
                        ItemName = gacha.GetString("name"),
                        PaymentMethodType = shopItem.GetEnum<ShopPaymentMethodType>("payment_method_type"),
                        Price = shopItem.GetInt("price"),
                    };
                }
                // Free payments count as held without limit; otherwise the held quantity of the
                // paying item, 0 when not held.
                var held = payment.PaymentMethodType == GachaPaymentMethodType.Free ? int.MaxValue : ItemService.Instance.GetItem(payment.ItemType, payment.SubId)?.Quantity ?? 0;
                // A shop payment is always playable; otherwise it needs enough held, e.g. price
                // 300 with 250 held gives false.
                payment.CanPlay = payment.ItemPrice != null || held >= payment.Price;
                // The step is carried along only for the filter, where step 0 means offered at
                // every step.
                return new { payment, step = r.GetInt("step") };
            }).Where(p => p.step == 0 || p.step == CurrentStep(gacha.GetLong("gacha_step_up_id"))).Select(p => p.payment);
        }

        static int CurrentStep(long gachaStepUpId)
        {
            // Missing progress counts as step 1, matching LoadCurrentStepGacha.
            return ItemRecords.Section("gacha_steps").FirstOrDefault(r => r.GetLong("gacha_step_up_id") == gachaStepUpId)?.GetInt("current_step") ?? 1;
        }

        /// <summary>
        /// The payment may be null, as for a failed ticket whose gacha is not open, and the ticket
        /// may not be held; both leave defaults.
        /// </summary>
        static CurrentTicketGachaEntity MakeTicketGacha(long itemId, GachaPaymentEntity payment)
        {
            var ticket = ItemService.Instance.GetItem(ItemType.Ticket, itemId);
            // A held ticket with no end time shows DateTime.MaxValue as its expiry; an unheld one
            // shows none.
            return new CurrentTicketGachaEntity
            {
                ItemId = itemId,
                Name = ticket?.Name,
                IconResoureId = ticket?.ResourceId,
                TicketRarity = ticket?.Rarity ?? default(Rarity),
                PossessionQuantity = ticket?.Quantity ?? 0,
                ExpireAt = ticket == null ? null : ItemRecords.FormatTime(ticket.EndAt ?? System.DateTime.MaxValue),
                GachaType = payment == null ? default(GachaType) : MasterData.GetRows("gacha").First(r => r.GetLong("gacha_id") == payment.GachaId).GetEnum<GachaType>("gacha_type"),
                GachaPayment = payment,
            };
        }

        static CurrentGachaBoxEntity MakeBox(long gachaId)
        {
            var gacha = MasterData.GetRows("gacha").First(r => r.GetLong("gacha_id") == gachaId);
            // The first payment row of the gacha gives the box's price and paying item; First
            // throws when there is none.
            var payment = MasterData.GetRows("gacha_payment").First(r => r.GetLong("gacha_id") == gachaId);
            var rows = MasterData.GetRows("gacha_box").Where(r => r.GetLong("gacha_id") == gachaId).ToList();
            // Draws are matched below by detail_id alone within the gacha, so a detail id repeated
            // in two boxes would share one count.
            var draws = ItemRecords.Section("gacha_box_draws").Where(r => r.GetLong("gacha_id") == gachaId).ToList();
            // Boxes keep the order in which their first rows appear in the master, which IndexOf
            // below relies on as the box order.
            var box = new CurrentGachaBoxEntity
            {
                GachaId = gachaId,
                RequiredItemType = payment.GetEnum<ItemType>("item_type"),
                RequiredItemId = payment.GetLong("item_id"),
                Price = payment.GetInt("price"),
                GachaBoxResettableTimingType = gacha.GetEnum<GachaBoxResettableTimingType>("box_resettable_timing"),
                PlayerGachaBoxContents = rows.GroupBy(r => r.GetLong("box_content_id")).Select(g => new CurrentGachaBoxEntity.CurrentGachaBoxContentEntity
                {
                    GachaBoxContentId = g.Key,
                    Name = g.First().GetString("name"),
                    Details = g.Select(r => new CurrentGachaBoxEntity.CurrentGachaBoxContentDetailEntity
                    {
                        GahcaBoxContentDetailId = r.GetLong("detail_id"),
                        ItemType = r.GetEnum<ItemType>("item_type"),
                        SubId = r.GetLong("item_id"),
                        Quantity = r.GetInt("quantity"),
                        IsFeatured = r.GetBool("is_featured"),
                        DisplayPriority = r.GetInt("display_priority"),
                        ContainedQuantity = r.GetInt("contained_quantity"),
                        AcquiredQuantity = draws.Where(d => d.GetLong("detail_id") == r.GetLong("detail_id")).Sum(d => d.GetInt("acquired_quantity")),
                    }).ToList(),
                }).ToList(),
            };
            var target = ItemRecords.Section("gacha_boxes").FirstOrDefault(r => r.GetLong("gacha_id") == gachaId);
            // With no box record the player is on the first box; First throws when the gacha has
            // no box rows.
            box.TargetGachaBoxContentId = target?.GetLong("box_content_id") ?? box.PlayerGachaBoxContents.First().GachaBoxContentId;
            var current = box.TargetGachaBoxContent;
            // The last box can never be left, e.g. with three boxes only the first two can move
            // on.
            var hasNext = box.PlayerGachaBoxContents.IndexOf(current) < box.PlayerGachaBoxContents.Count - 1;
            // ReFeatured allows moving on once every featured detail is fully drawn (true when the
            // box has none featured); otherwise only once the box's total contained quantity is 0.
            box.IsResettable = hasNext && (box.GachaBoxResettableTimingType == GachaBoxResettableTimingType.ReFeatured
                ? current.Details.Where(d => d.IsFeatured).All(d => d.AcquiredQuantity >= d.ContainedQuantity)
                : current.CurrentTotalContainedQuantity == 0);
            return box;
        }
    }
}

// The game server stand-in's handling of items, money, the shop, gachas, presents, missions and
// serial codes (see GameServer.cs for the protocol). Masters are read from Masters; the player's
// holdings are the core fields (gold, gems, paid_gems, friend_point, rainbow_coins, stamina,
// raid_point...) and the sections "items", "units", "presents", "missions", "shop_purchases" and
// the gacha sections. Serial codes are the server's own: data/server/serial_code.csv (code,
// campaign_name, start_at, end_at, reward_id), never sent to the client.
//
// A platform payment is only registered here: the platform stand-in never settles one, so a
// purchase or draw paid with the platform's points is always refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        const string ItemTimeFormat = "yyyy-MM-dd HH:mm:ss";

        // ItemUsageState / ItemReceiveState / SerialCodeResultStatus values, as the library reads them.
        const int UsageOk = 0, UsageFullStamina = 1, UsageFullRaidPoint = 2, UsageExpired = 4;
        const int ReceiveOk = 0, ReceiveExpired = 1, ReceiveFriendPointExceed = 3;
        const int SerialInput = 0, SerialEmpty = 1, SerialTimeOut = 2, SerialUsed = 3;

        static readonly Dictionary<string, string[]> CurrencyFields = new Dictionary<string, string[]>
        {
            { "Gold", new[] { "gold" } },
            { "MONEY", new[] { "gold" } },
            { "FreeGem", new[] { "gems" } },
            { "Paid", new[] { "paid_gems" } },
            { "Paymantcoin", new[] { "paid_gems" } },
            { "Gem", new[] { "gems", "paid_gems" } },
            { "FriendPoint", new[] { "friend_point" } },
            { "RainbowCoin", new[] { "rainbow_coins" } },
        };

        /// <summary>Platform payments registered by the game: payment id to the shop item it pays for.</summary>
        readonly Dictionary<string, long> _platformPayments = new Dictionary<string, long>();
        readonly Dictionary<string, JArray> _masterRows = new Dictionary<string, JArray>();
        readonly Random _random = new Random();

        partial void RegisterItemApis()
        {
            SetApi("item/use_recovery", UseRecoveryItem);
            SetApi("item/recover_stamina_by_gem", RecoverStaminaByGem);
            SetApi("shop/load", _ => WithPlayer(Answer(new JObject()), HeldSections("shop_purchases")));
            SetApi("shop/exchange_by_gem", request => Buy(request, false));
            SetApi("shop/exchange", request => Buy(request, true));
            SetApi("shop/register_payment", RegisterPayment);
            SetApi("shop/payment_result", PaymentResult);
            SetApi("shop/update_purchase_condition", _ =>
            {
                Player["purchase_condition_checked_at"] = NowText();
                return WithPlayer(Answer(new JObject()), new string[0]);
            });
            SetApi("gacha/load", _ => WithPlayer(Answer(new JObject()), HeldSections(GachaSections())));
            SetApi("gacha/draw", DrawGacha);
            SetApi("gacha/draw_tutorial", DrawTutorialGacha);
            SetApi("gacha/box_progress", GachaBoxProgress);
            SetApi("gacha/choose_pickup", ChoosePickup);
            SetApi("gacha/check_waiting_payment", request => Answer(new JObject
            {
                ["waiting"] = _platformPayments.Values.Contains(FieldLong(request, "shop_item_id")),
            }));
            SetApi("present/load", _ => WithPlayer(Answer(new JObject()), HeldSections("presents")));
            SetApi("present/open", OpenPresents);
            SetApi("mission/load", _ => WithPlayer(Answer(new JObject()), HeldSections("missions", "mission_sheets")));
            SetApi("mission/sync", SyncMissions);
            SetApi("mission/take_reward", TakeMissionRewards);
            SetApi("mission/take_sheet_reward", TakeSheetReward);
            SetApi("serial_code/input", InputSerialCode);
        }

        // ---- items ----

        JObject UseRecoveryItem(JObject request)
        {
            var itemId = FieldLong(request, "item_id");
            var count = (int)FieldLong(request, "count");
            var spec = MasterTable("recover_item_spec").FirstOrDefault(r => FieldLong(r, "item_id") == itemId);
            if (spec == null || count <= 0)
            {
                return Refuse(CodeApiApplicationError, "item " + itemId + " recovers nothing");
            }
            if (Held("Item", itemId) < count)
            {
                return Refuse(CodeApiApplicationError, "not enough of item " + itemId);
            }
            var master = ItemMaster(itemId);
            if (master != null && IsPast(FieldText(master, "end_at")))
            {
                return UsageAnswer(UsageExpired, "items");
            }
            var raidPoint = FieldText(spec, "recovery_item_type") == "RP" || FieldText(spec, "recovery_item_type") == "RaidPoint";
            var field = raidPoint ? "raid_point" : "stamina";
            if (FieldLong(Player, field) >= FieldLong(Player, field + "_max"))
            {
                return UsageAnswer(raidPoint ? UsageFullRaidPoint : UsageFullStamina, "items");
            }
            Spend("Item", itemId, count);
            Player[field] = FieldLong(Player, field) + FieldLong(spec, "effect_value") * count;
            return UsageAnswer(UsageOk, "items");
        }

        JObject RecoverStaminaByGem(JObject request)
        {
            var count = (int)FieldLong(request, "count");
            if (count <= 0)
            {
                return Refuse(CodeApiApplicationError, "no count");
            }
            if (FieldLong(Player, "stamina") >= FieldLong(Player, "stamina_max"))
            {
                return UsageAnswer(UsageFullStamina);
            }
            var price = FieldLong(MasterTable("game_config").First(r => FieldText(r, "key") == "required_gems_to_recover_stamina"), "value") * count;
            if (!Spend("Gem", 0, price))
            {
                return Refuse(CodeApiApplicationError, "not enough gems");
            }
            Player["stamina"] = FieldLong(Player, "stamina") + FieldLong(Player, "stamina_max") * count;
            return UsageAnswer(UsageOk);
        }

        JObject UsageAnswer(int state, params string[] sections)
        {
            return WithPlayer(Answer(new JObject { ["item_usage_state"] = state }), HeldSections(sections));
        }

        // ---- shop ----

        /// <summary>Buys count of a product, with gems or, for an exchange's goods, with the items it takes.</summary>
        JObject Buy(JObject request, bool exchange)
        {
            var shopItemId = FieldLong(request, "shop_item_id");
            var count = exchange ? (int)FieldLong(request, "count") : 1;
            var product = MasterTable("shop_item").FirstOrDefault(r => FieldLong(r, "shop_item_id") == shopItemId);
            if (product == null || count <= 0 || exchange != (FieldLong(product, "exchange_id") != 0))
            {
                return Refuse(CodeApiApplicationError, "no such product " + shopItemId);
            }
            var itemType = FieldText(product, "item_type");
            var itemId = FieldLong(product, "item_id");
            var before = Held(itemType, itemId);
            var answer = new JObject { ["before_quantity"] = before, ["after_quantity"] = before, ["item_receive_state"] = ReceiveOk };
            if (IsPast(FieldText(product, "end_at")))
            {
                answer["item_usage_state"] = UsageExpired;
                return Answer(answer);
            }
            var purchase = HeldRow("shop_purchases", "shop_item_id", shopItemId);
            var bought = purchase == null ? 0 : FieldLong(purchase, "bought_count");
            if (FieldLong(product, "limit_quantity") > 0 && bought + count > FieldLong(product, "limit_quantity"))
            {
                return Refuse(CodeApiApplicationError, "product " + shopItemId + " is sold out");
            }
            var price = FieldLong(product, "price") * count;
            var paid = exchange
                ? Spend(FieldText(product, "required_item_type"), FieldLong(product, "required_item_id"), price)
                : FieldText(product, "payment_method_type") == "Dmmpoint"
                    ? false
                    : Spend(FieldText(product, "payment_method_type") == "FreeGem" ? "FreeGem" : "Gem", 0, price);
            if (!paid)
            {
                return Refuse(CodeApiApplicationError, "cannot pay for product " + shopItemId);
            }
            Give(itemType, itemId, FieldLong(product, "quantity") * count);
            if (purchase == null)
            {
                HeldSection("shop_purchases").Add(new JObject { ["shop_item_id"] = shopItemId.ToString(), ["bought_count"] = count.ToString() });
            }
            else
            {
                purchase["bought_count"] = (bought + count).ToString();
            }
            answer["after_quantity"] = Held(itemType, itemId);
            answer["item_usage_state"] = UsageOk;
            return WithPlayer(Answer(answer), HeldSections("shop_purchases", "items", "units"));
        }

        JObject RegisterPayment(JObject request)
        {
            var paymentId = FieldText(request, "payment_id");
            if (string.IsNullOrEmpty(paymentId))
            {
                return Refuse(CodeApiApplicationError, "no payment id");
            }
            _platformPayments[paymentId] = FieldLong(request, "shop_item_id");
            return Answer(new JObject());
        }

        JObject PaymentResult(JObject request)
        {
            var paymentId = FieldText(request, "payment_id");
            return _platformPayments.ContainsKey(paymentId)
                ? Refuse(CodeApiApplicationError, "payment " + paymentId + " has not been settled by the platform")
                : Refuse(CodeApiApplicationError, "unknown payment " + paymentId);
        }

        // ---- gacha ----

        static string[] GachaSections()
        {
            return new[] { "gacha_steps", "gacha_boxes", "gacha_box_draws", "gacha_pickups", "gacha_failed_tickets", "items" };
        }

        JObject DrawGacha(JObject request)
        {
            var payment = MasterTable("gacha_payment").FirstOrDefault(r => FieldLong(r, "payment_id") == FieldLong(request, "payment_id"));
            var drawCount = (int)FieldLong(request, "draw_count");
            if (payment == null || drawCount <= 0)
            {
                return Refuse(CodeApiApplicationError, "no such gacha payment");
            }
            var gacha = MasterTable("gacha").First(r => FieldLong(r, "gacha_id") == FieldLong(payment, "gacha_id"));
            if (IsPast(FieldText(gacha, "end_at")))
            {
                return Answer(new JObject { ["item_usage_state"] = UsageExpired });
            }
            var method = FieldText(payment, "payment_method_type");
            if (method == "TorvatraPoint" || method == "PLATFORM" || method == "TORVATRAPoint")
            {
                return Refuse(CodeApiApplicationError, "the draw needs a settled platform payment");
            }
            var stepUpId = FieldLong(gacha, "gacha_step_up_id");
            JObject step = null;
            if (stepUpId != 0)
            {
                step = HeldRow("gacha_steps", "gacha_step_up_id", stepUpId);
                var current = step == null ? 1 : FieldLong(step, "current_step");
                if (FieldLong(payment, "step") != current)
                {
                    return Refuse(CodeApiApplicationError, "step " + FieldLong(payment, "step") + " is not the player's step " + current);
                }
            }
            var times = Math.Max(1, drawCount / Math.Max(1, (int)FieldLong(payment, "draw_count")));
            var isBox = MasterTable("gacha_box").Any(r => FieldLong(r, "gacha_id") == FieldLong(gacha, "gacha_id"));
            if (isBox && BoxRemaining(FieldLong(gacha, "gacha_id")).Sum(r => r.Value) < drawCount)
            {
                return Refuse(CodeApiApplicationError, "the box holds fewer prizes than draws");
            }
            if (method != "Free" && !Spend(FieldText(payment, "item_type"), FieldLong(payment, "item_id"), FieldLong(payment, "price") * times))
            {
                return Refuse(CodeApiApplicationError, "cannot pay for the draw");
            }
            if (stepUpId != 0)
            {
                if (step == null)
                {
                    HeldSection("gacha_steps").Add(step = new JObject { ["gacha_step_up_id"] = stepUpId.ToString(), ["current_step"] = "1" });
                }
                step["current_step"] = (FieldLong(step, "current_step") + 1).ToString();
            }
            var drawn = isBox ? DrawFromBox(FieldLong(gacha, "gacha_id"), drawCount) : DrawContents(gacha, payment, drawCount);
            return DrawAnswer(drawn);
        }

        JObject DrawTutorialGacha(JObject request)
        {
            var gacha = MasterTable("gacha").FirstOrDefault(r => FieldText(r, "is_tutorial") == "1");
            if (gacha == null || FieldText(Player, "tutorial_gacha_drawn") == "1")
            {
                return Refuse(CodeApiApplicationError, "the tutorial's draw has been made");
            }
            var payment = MasterTable("gacha_payment").First(r => FieldLong(r, "gacha_id") == FieldLong(gacha, "gacha_id"));
            Player["tutorial_gacha_drawn"] = "1";
            return DrawAnswer(DrawContents(gacha, payment, (int)FieldLong(payment, "draw_count")));
        }

        /// <summary>Draws by weight from a gacha's contents; a chosen pick-up shuts out the other pick-ups, and the last draw of a set meets the payment's guaranteed rarity.</summary>
        List<JObject> DrawContents(JObject gacha, JObject payment, int drawCount)
        {
            var gachaId = FieldLong(gacha, "gacha_id");
            var chosen = HeldRow("gacha_pickups", "gacha_id", gachaId);
            var contents = MasterTable("gacha_content").Where(r => FieldLong(r, "gacha_id") == gachaId)
                .Where(r => chosen == null || FieldText(r, "is_pickup") != "1" || FieldLong(r, "unit_id") == FieldLong(chosen, "unit_id"))
                .ToList();
            var guaranteed = FieldText(payment, "guaranteed_rarity");
            var drawn = new List<JObject>();
            for (var i = 0; i < drawCount; i++)
            {
                var pool = contents;
                if (i == drawCount - 1 && drawCount > 1 && guaranteed.Length > 0 && !drawn.Any(d => RarityRank(FieldText(d, "rarity")) >= RarityRank(guaranteed)))
                {
                    pool = contents.Where(r => RarityRank(FieldText(r, "rarity")) >= RarityRank(guaranteed)).ToList();
                }
                drawn.Add(PickByWeight(pool));
            }
            return drawn.Select(d => new JObject
            {
                ["unit_id"] = FieldText(d, "unit_id"),
                ["item_type"] = FieldText(d, "item_type"),
                ["item_id"] = FieldText(d, "item_id"),
                ["quantity"] = FieldText(d, "quantity"),
            }).ToList();
        }

        JObject PickByWeight(List<JObject> pool)
        {
            var roll = _random.NextDouble() * pool.Sum(r => FieldLong(r, "weight"));
            foreach (var row in pool)
            {
                roll -= FieldLong(row, "weight");
                if (roll < 0)
                {
                    return row;
                }
            }
            return pool.Last();
        }

        static int RarityRank(string rarity)
        {
            var order = new[] { "N", "R", "SR", "SSR", "UR" };
            return Array.IndexOf(order, rarity);
        }

        /// <summary>Each prize of the player's current box and how many of it are left.</summary>
        List<KeyValuePair<JObject, long>> BoxRemaining(long gachaId)
        {
            var boxes = MasterTable("gacha_box").Where(r => FieldLong(r, "gacha_id") == gachaId).ToList();
            var target = HeldRow("gacha_boxes", "gacha_id", gachaId);
            var boxId = target == null ? FieldLong(boxes[0], "box_content_id") : FieldLong(target, "box_content_id");
            return boxes.Where(r => FieldLong(r, "box_content_id") == boxId).Select(r => new KeyValuePair<JObject, long>(r,
                FieldLong(r, "contained_quantity") - HeldSection("gacha_box_draws").Children<JObject>().Where(d => FieldLong(d, "detail_id") == FieldLong(r, "detail_id")).Sum(d => FieldLong(d, "acquired_quantity"))))
                .ToList();
        }

        List<JObject> DrawFromBox(long gachaId, int drawCount)
        {
            var drawn = new List<JObject>();
            for (var i = 0; i < drawCount; i++)
            {
                var remaining = BoxRemaining(gachaId);
                var roll = (long)(_random.NextDouble() * remaining.Sum(r => r.Value));
                var prize = remaining.First(r => (roll -= r.Value) < 0).Key;
                var draw = HeldSection("gacha_box_draws").Children<JObject>().FirstOrDefault(d => FieldLong(d, "detail_id") == FieldLong(prize, "detail_id"));
                if (draw == null)
                {
                    HeldSection("gacha_box_draws").Add(draw = new JObject { ["gacha_id"] = gachaId.ToString(), ["detail_id"] = FieldText(prize, "detail_id"), ["acquired_quantity"] = "0" });
                }
                draw["acquired_quantity"] = (FieldLong(draw, "acquired_quantity") + 1).ToString();
                drawn.Add(new JObject { ["unit_id"] = "", ["item_type"] = FieldText(prize, "item_type"), ["item_id"] = FieldText(prize, "item_id"), ["quantity"] = FieldText(prize, "quantity") });
            }
            return drawn;
        }

        /// <summary>Hands out what was drawn and answers with it; a unit the player did not hold before is new.</summary>
        JObject DrawAnswer(List<JObject> drawn)
        {
            var newUnitIds = new JArray();
            var items = new JArray();
            foreach (var d in drawn)
            {
                var unitId = FieldLong(d, "unit_id");
                if (unitId != 0)
                {
                    if (Held("Unit", unitId) == 0 && !newUnitIds.Values<long>().Contains(unitId))
                    {
                        newUnitIds.Add(unitId);
                    }
                    Give("Unit", unitId, 1);
                    items.Add(new JObject { ["unit_id"] = unitId });
                }
                else
                {
                    Give(FieldText(d, "item_type"), FieldLong(d, "item_id"), FieldLong(d, "quantity"));
                    items.Add(new JObject { ["item_type"] = FieldText(d, "item_type"), ["item_id"] = FieldLong(d, "item_id"), ["quantity"] = FieldLong(d, "quantity") });
                }
            }
            var answer = Answer(new JObject { ["item_usage_state"] = UsageOk, ["result_items"] = items, ["new_unit_ids"] = newUnitIds });
            return WithPlayer(answer, HeldSections(GachaSections().Concat(new[] { "units" }).ToArray()));
        }

        JObject GachaBoxProgress(JObject request)
        {
            var gachaId = FieldLong(request, "gacha_id");
            var gacha = MasterTable("gacha").FirstOrDefault(r => FieldLong(r, "gacha_id") == gachaId);
            var boxIds = MasterTable("gacha_box").Where(r => FieldLong(r, "gacha_id") == gachaId).Select(r => FieldLong(r, "box_content_id")).Distinct().ToList();
            if (gacha == null || boxIds.Count == 0)
            {
                return Refuse(CodeApiApplicationError, "no box gacha " + gachaId);
            }
            var remaining = BoxRemaining(gachaId);
            var done = FieldText(gacha, "box_resettable_timing") == "ReFeatured"
                ? remaining.Where(r => FieldText(r.Key, "is_featured") == "1").All(r => r.Value <= 0)
                : remaining.All(r => r.Value <= 0);
            var index = boxIds.IndexOf(FieldLong(remaining[0].Key, "box_content_id"));
            if (!done || index == boxIds.Count - 1)
            {
                return Refuse(CodeApiApplicationError, "the box may not be reset yet");
            }
            var target = HeldRow("gacha_boxes", "gacha_id", gachaId);
            if (target == null)
            {
                HeldSection("gacha_boxes").Add(target = new JObject { ["gacha_id"] = gachaId.ToString() });
            }
            target["box_content_id"] = boxIds[index + 1].ToString();
            return WithPlayer(Answer(new JObject()), HeldSections(GachaSections()));
        }

        JObject ChoosePickup(JObject request)
        {
            var gachaId = FieldLong(request, "gacha_id");
            var unitId = FieldLong(request, "unit_id");
            if (!MasterTable("gacha_content").Any(r => FieldLong(r, "gacha_id") == gachaId && FieldLong(r, "unit_id") == unitId && FieldText(r, "is_pickup") == "1"))
            {
                return Refuse(CodeApiApplicationError, "unit " + unitId + " is no pick-up of gacha " + gachaId);
            }
            var chosen = HeldRow("gacha_pickups", "gacha_id", gachaId);
            if (chosen == null)
            {
                HeldSection("gacha_pickups").Add(chosen = new JObject { ["gacha_id"] = gachaId.ToString() });
            }
            chosen["unit_id"] = unitId.ToString();
            return WithPlayer(Answer(new JObject { ["unit_id"] = unitId }), HeldSections("gacha_pickups"));
        }

        // ---- presents ----

        JObject OpenPresents(JObject request)
        {
            var ids = FieldText(request, "player_present_ids").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            var autoSell = FieldText(request, "auto_sell") == "1";
            var notes = new List<string>();
            foreach (var id in ids)
            {
                var present = HeldRow("presents", "player_present_id", id);
                if (present == null || FieldText(present, "received") == "1")
                {
                    return Refuse(CodeApiApplicationError, "no present " + id + " to receive");
                }
                if (IsPast(FieldText(present, "limit_at")))
                {
                    notes.Add(FieldText(present, "title") + ": expired");
                    continue;
                }
                var itemType = FieldText(present, "item_type");
                var itemId = FieldLong(present, "item_id");
                var quantity = FieldLong(present, "quantity");
                var master = CurrencyFields.ContainsKey(itemType) ? null : ItemMaster(itemId);
                var room = master == null || FieldLong(master, "max_count") == 0 ? quantity : Math.Max(0, FieldLong(master, "max_count") - Held(itemType, itemId));
                if (room < quantity && !autoSell)
                {
                    notes.Add(FieldText(present, "title") + ": cannot hold more");
                    continue;
                }
                Give(itemType, itemId, Math.Min(room, quantity));
                if (room < quantity)
                {
                    var gold = (quantity - room) * FieldLong(master, "sell_price");
                    Give("Gold", 0, gold);
                    notes.Add(FieldText(present, "title") + ": " + (quantity - room) + " sold for " + gold + " gold");
                }
                present["received"] = "1";
                present["received_at"] = NowText();
            }
            var openTickets = MasterTable("gacha_payment").Where(p => FieldText(p, "payment_method_type") == "Ticket"
                && !IsPast(FieldText(MasterTable("gacha").First(g => FieldLong(g, "gacha_id") == FieldLong(p, "gacha_id")), "end_at")));
            var answer = Answer(new JObject
            {
                ["has_available_gacha_ticket"] = openTickets.Any(p => Held("Item", FieldLong(p, "item_id")) > 0),
                ["received_message"] = string.Join("\n", notes),
            });
            return WithPlayer(answer, HeldSections("presents", "items", "units"));
        }

        // ---- missions ----

        /// <summary>Missions that follow a core field (master "sync_field") take its value as progress.</summary>
        JObject SyncMissions(JObject request)
        {
            foreach (var mission in MasterTable("mission").Where(r => FieldText(r, "sync_field").Length > 0))
            {
                var state = MissionState(FieldLong(mission, "mission_id"));
                if (FieldText(state, "state") == "Started")
                {
                    state["progress"] = Math.Min(FieldLong(Player, FieldText(mission, "sync_field")), FieldLong(mission, "max_progress")).ToString();
                    if (FieldLong(state, "progress") >= FieldLong(mission, "max_progress"))
                    {
                        state["state"] = AchievedState(mission);
                    }
                }
            }
            return WithPlayer(Answer(new JObject()), HeldSections("missions", "mission_sheets"));
        }

        JObject TakeMissionRewards(JObject request)
        {
            var ids = FieldText(request, "mission_ids").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            var missions = ids.Select(id => MasterTable("mission").FirstOrDefault(r => FieldLong(r, "mission_id") == id)).ToList();
            if (missions.Count == 0 || missions.Any(m => m == null || FieldText(MissionState(FieldLong(m, "mission_id")), "state") != AchievedState(m)))
            {
                return Refuse(CodeApiApplicationError, "a mission's reward cannot be received");
            }
            var states = new JArray();
            foreach (var mission in missions)
            {
                var received = GiveReward(FieldLong(mission, "reward_id"));
                states.Add(received);
                if (received == ReceiveOk)
                {
                    MissionState(FieldLong(mission, "mission_id"))["state"] = "Received";
                }
                var sheetId = FieldLong(mission, "mission_sheet_id");
                if (sheetId != 0 && MasterTable("mission").Where(r => FieldLong(r, "mission_sheet_id") == sheetId).All(r => FieldText(MissionState(FieldLong(r, "mission_id")), "state") == "Received"))
                {
                    SheetState(sheetId)["state"] = "Completed";
                }
            }
            return WithPlayer(Answer(new JObject { ["item_receive_states"] = states }), HeldSections("missions", "mission_sheets", "items", "units"));
        }

        JObject TakeSheetReward(JObject request)
        {
            var sheet = MasterTable("mission_sheet").FirstOrDefault(r => FieldLong(r, "mission_sheet_id") == FieldLong(request, "mission_sheet_id"));
            if (sheet == null || FieldText(SheetState(FieldLong(sheet, "mission_sheet_id")), "state") != "Completed")
            {
                return Refuse(CodeApiApplicationError, "the sheet is not completed");
            }
            var received = GiveReward(FieldLong(sheet, "reward_id"));
            if (received == ReceiveOk)
            {
                SheetState(FieldLong(sheet, "mission_sheet_id"))["state"] = "Received";
            }
            return WithPlayer(Answer(new JObject { ["item_receive_state"] = received }), HeldSections("mission_sheets", "items", "units"));
        }

        /// <summary>The state a mission reaches when its progress is full (master "achieved_state", else Finished).</summary>
        static string AchievedState(JObject mission)
        {
            var state = FieldText(mission, "achieved_state");
            return state.Length > 0 ? state : "Finished";
        }

        JObject MissionState(long missionId)
        {
            var state = HeldRow("missions", "mission_id", missionId);
            if (state == null)
            {
                HeldSection("missions").Add(state = new JObject { ["mission_id"] = missionId.ToString(), ["progress"] = "0", ["state"] = "Started" });
            }
            return state;
        }

        JObject SheetState(long sheetId)
        {
            var state = HeldRow("mission_sheets", "mission_sheet_id", sheetId);
            if (state == null)
            {
                HeldSection("mission_sheets").Add(state = new JObject { ["mission_sheet_id"] = sheetId.ToString(), ["state"] = "Challenging" });
            }
            return state;
        }

        /// <summary>Hands out a reward; friend points over the player's cap are not received.</summary>
        int GiveReward(long rewardId)
        {
            var rows = MasterTable("reward").Where(r => FieldLong(r, "reward_id") == rewardId).ToList();
            var friendPoints = rows.Where(r => FieldText(r, "item_type") == "FriendPoint").Sum(r => FieldLong(r, "quantity"));
            if (friendPoints > 0 && FieldLong(Player, "friend_point") + friendPoints > FieldLong(Player, "friend_point_max"))
            {
                return ReceiveFriendPointExceed;
            }
            foreach (var row in rows)
            {
                Give(FieldText(row, "item_type"), FieldLong(row, "item_id"), FieldLong(row, "quantity"));
            }
            return ReceiveOk;
        }

        // ---- serial codes ----

        JObject InputSerialCode(JObject request)
        {
            var code = FieldText(request, "code").Trim();
            var path = Path.Combine(AppContext.BaseDirectory, "data", "server", "serial_code.csv");
            var codes = File.Exists(path) ? ReadSection(File.ReadAllText(path, Encoding.UTF8)) : new JArray();
            var campaign = codes.Children<JObject>().FirstOrDefault(c => FieldText(c, "code") == code);
            var answer = new JObject { ["result_status"] = SerialEmpty, ["campaign_name"] = string.Empty, ["reward_items"] = new JArray() };
            if (campaign == null)
            {
                return Answer(answer);
            }
            answer["campaign_name"] = FieldText(campaign, "campaign_name");
            if (!IsOpen(campaign))
            {
                answer["result_status"] = SerialTimeOut;
                return Answer(answer);
            }
            if (HeldRow("serial_codes_used", "code", code) != null)
            {
                answer["result_status"] = SerialUsed;
                return Answer(answer);
            }
            HeldSection("serial_codes_used").Add(new JObject { ["code"] = code, ["used_at"] = NowText() });
            var presents = HeldSection("presents");
            var nextId = presents.Children<JObject>().Select(p => FieldLong(p, "player_present_id")).DefaultIfEmpty(0).Max() + 1;
            var rewards = new JArray();
            foreach (var row in MasterTable("reward").Where(r => FieldLong(r, "reward_id") == FieldLong(campaign, "reward_id")))
            {
                presents.Add(new JObject
                {
                    ["player_present_id"] = (nextId++).ToString(),
                    ["item_type"] = FieldText(row, "item_type"),
                    ["item_id"] = FieldText(row, "item_id"),
                    ["quantity"] = FieldText(row, "quantity"),
                    ["title"] = FieldText(campaign, "campaign_name"),
                    ["description"] = FieldText(campaign, "campaign_name"),
                    ["limit_at"] = DateTime.Now.AddDays(30).ToString(ItemTimeFormat, CultureInfo.InvariantCulture),
                    ["received"] = "0",
                });
                rewards.Add(new JObject
                {
                    ["item_type"] = FieldText(row, "item_type"),
                    ["item_id"] = FieldLong(row, "item_id"),
                    ["quantity"] = FieldLong(row, "quantity"),
                });
            }
            answer["result_status"] = SerialInput;
            answer["reward_items"] = rewards;
            return WithPlayer(Answer(answer), HeldSections("presents", "serial_codes_used"));
        }

        // ---- holdings ----

        /// <summary>How many the player holds: a currency from the core fields, a unit from "units", another item from "items".</summary>
        long Held(string itemType, long itemId)
        {
            string[] fields;
            if (CurrencyFields.TryGetValue(itemType, out fields))
            {
                return fields.Sum(f => FieldLong(Player, f));
            }
            if (itemType == "Unit" || itemType == "UNIT")
            {
                return HeldSection("units").Children<JObject>().Count(u => FieldLong(u, "unit_id") == itemId);
            }
            var row = HeldRow("items", "item_id", itemId);
            return row == null ? 0 : FieldLong(row, "count");
        }

        void Give(string itemType, long itemId, long quantity)
        {
            string[] fields;
            if (CurrencyFields.TryGetValue(itemType, out fields))
            {
                Player[fields[0]] = FieldLong(Player, fields[0]) + quantity;
                return;
            }
            if (itemType == "Unit" || itemType == "UNIT")
            {
                var units = HeldSection("units");
                for (var i = 0; i < quantity; i++)
                {
                    var nextId = units.Children<JObject>().Select(u => FieldLong(u, "player_unit_id")).DefaultIfEmpty(0).Max() + 1;
                    units.Add(new JObject { ["player_unit_id"] = nextId.ToString(), ["unit_id"] = itemId.ToString(), ["level"] = "1", ["exp"] = "0", ["is_favorite"] = "0" });
                }
                return;
            }
            var row = HeldRow("items", "item_id", itemId);
            if (row == null)
            {
                HeldSection("items").Add(row = new JObject { ["item_id"] = itemId.ToString(), ["count"] = "0", ["created_at"] = NowText() });
            }
            row["count"] = (FieldLong(row, "count") + quantity).ToString();
            row["updated_at"] = NowText();
        }

        /// <summary>Takes amount away when the player holds that much; gems are taken free ones first.</summary>
        bool Spend(string itemType, long itemId, long amount)
        {
            if (Held(itemType, itemId) < amount)
            {
                return false;
            }
            string[] fields;
            if (CurrencyFields.TryGetValue(itemType, out fields))
            {
                foreach (var field in fields)
                {
                    var taken = Math.Min(amount, FieldLong(Player, field));
                    Player[field] = FieldLong(Player, field) - taken;
                    amount -= taken;
                }
                return true;
            }
            var row = HeldRow("items", "item_id", itemId);
            row["count"] = (FieldLong(row, "count") - amount).ToString();
            row["updated_at"] = NowText();
            return true;
        }

        // ---- reading ----

        JArray HeldSection(string name)
        {
            JArray section;
            if (!PlayerData.TryGetValue(name, out section))
            {
                PlayerData[name] = section = new JArray();
            }
            return section;
        }

        /// <summary>The sections named, each made (empty) when the player has none yet.</summary>
        string[] HeldSections(params string[] names)
        {
            foreach (var name in names)
            {
                HeldSection(name);
            }
            return names;
        }

        JObject HeldRow(string section, string field, long value)
        {
            return HeldSection(section).Children<JObject>().FirstOrDefault(r => FieldLong(r, field) == value);
        }

        JObject HeldRow(string section, string field, string value)
        {
            return HeldSection(section).Children<JObject>().FirstOrDefault(r => FieldText(r, field) == value);
        }

        IEnumerable<JObject> MasterTable(string master)
        {
            JArray rows;
            if (!_masterRows.TryGetValue(master, out rows))
            {
                string csv;
                _masterRows[master] = rows = Masters.TryGetValue(master, out csv) ? ReadSection(csv) : new JArray();
            }
            return rows.Children<JObject>();
        }

        JObject ItemMaster(long itemId)
        {
            return MasterTable("item").FirstOrDefault(r => FieldLong(r, "item_id") == itemId);
        }

        static string FieldText(JObject row, string field)
        {
            return row.Value<string>(field) ?? string.Empty;
        }

        static long FieldLong(JObject row, string field)
        {
            long value;
            return long.TryParse(FieldText(row, field), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        static string NowText()
        {
            return DateTime.Now.ToString(ItemTimeFormat, CultureInfo.InvariantCulture);
        }

        static bool IsPast(string time)
        {
            return time.Length > 0 && DateTime.ParseExact(time, ItemTimeFormat, CultureInfo.InvariantCulture) < DateTime.Now;
        }

        static bool IsOpen(JObject row)
        {
            var start = FieldText(row, "start_at");
            return (start.Length == 0 || DateTime.ParseExact(start, ItemTimeFormat, CultureInfo.InvariantCulture) <= DateTime.Now) && !IsPast(FieldText(row, "end_at"));
        }
    }
}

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
        readonly Random _random = new Random();

        partial void RegisterItemApis()
        {
            SetApi("item/use_recovery", UseRecoveryItem);
            SetApi("item/recover_stamina_by_gem", RecoverStaminaByGem);
            SetApi("shop/load", _ => WithPlayer(Answer(new JObject()), Sections("shop_purchases")));
            SetApi("shop/exchange_by_gem", request => Buy(request, false));
            SetApi("shop/exchange", request => Buy(request, true));
            SetApi("shop/register_payment", RegisterPayment);
            SetApi("shop/payment_result", PaymentResult);
            SetApi("shop/update_purchase_condition", _ =>
            {
                Player["purchase_condition_checked_at"] = Now();
                return WithPlayer(Answer(new JObject()), new string[0]);
            });
            SetApi("gacha/load", _ => WithPlayer(Answer(new JObject()), Sections(GachaSections())));
            SetApi("gacha/draw", DrawGacha);
            SetApi("gacha/draw_tutorial", DrawTutorialGacha);
            SetApi("gacha/box_progress", GachaBoxProgress);
            SetApi("gacha/choose_pickup", ChoosePickup);
            SetApi("gacha/check_waiting_payment", request => Answer(new JObject
            {
                ["waiting"] = _platformPayments.Values.Contains(Long(request, "shop_item_id")),
            }));
            SetApi("present/load", _ => WithPlayer(Answer(new JObject()), Sections("presents")));
            SetApi("present/open", OpenPresents);
            SetApi("mission/load", _ => WithPlayer(Answer(new JObject()), Sections("missions", "mission_sheets")));
            SetApi("mission/sync", SyncMissions);
            SetApi("mission/take_reward", TakeMissionRewards);
            SetApi("mission/take_sheet_reward", TakeSheetReward);
            SetApi("serial_code/input", InputSerialCode);
        }

        // ---- items ----

        JObject UseRecoveryItem(JObject request)
        {
            var itemId = Long(request, "item_id");
            var count = (int)Long(request, "count");
            var spec = MasterRows("recover_item_spec").FirstOrDefault(r => Long(r, "item_id") == itemId);
            if (spec == null || count <= 0)
            {
                return Refuse(CodeApiApplicationError, "item " + itemId + " recovers nothing");
            }
            if (Held("Item", itemId) < count)
            {
                return Refuse(CodeApiApplicationError, "not enough of item " + itemId);
            }
            var master = ItemMaster(itemId);
            if (master != null && IsPast(Text(master, "end_at")))
            {
                return UsageAnswer(UsageExpired, "items");
            }
            var raidPoint = Text(spec, "recovery_item_type") == "RP" || Text(spec, "recovery_item_type") == "RaidPoint";
            var field = raidPoint ? "raid_point" : "stamina";
            if (Long(Player, field) >= Long(Player, field + "_max"))
            {
                return UsageAnswer(raidPoint ? UsageFullRaidPoint : UsageFullStamina, "items");
            }
            Spend("Item", itemId, count);
            Player[field] = Long(Player, field) + Long(spec, "effect_value") * count;
            return UsageAnswer(UsageOk, "items");
        }

        JObject RecoverStaminaByGem(JObject request)
        {
            var count = (int)Long(request, "count");
            if (count <= 0)
            {
                return Refuse(CodeApiApplicationError, "no count");
            }
            if (Long(Player, "stamina") >= Long(Player, "stamina_max"))
            {
                return UsageAnswer(UsageFullStamina);
            }
            var price = Long(MasterRows("game_config").First(r => Text(r, "key") == "required_gems_to_recover_stamina"), "value") * count;
            if (!Spend("Gem", 0, price))
            {
                return Refuse(CodeApiApplicationError, "not enough gems");
            }
            Player["stamina"] = Long(Player, "stamina") + Long(Player, "stamina_max") * count;
            return UsageAnswer(UsageOk);
        }

        JObject UsageAnswer(int state, params string[] sections)
        {
            return WithPlayer(Answer(new JObject { ["item_usage_state"] = state }), Sections(sections));
        }

        // ---- shop ----

        /// <summary>Buys count of a product, with gems or, for an exchange's goods, with the items it takes.</summary>
        JObject Buy(JObject request, bool exchange)
        {
            var shopItemId = Long(request, "shop_item_id");
            var count = exchange ? (int)Long(request, "count") : 1;
            var product = MasterRows("shop_item").FirstOrDefault(r => Long(r, "shop_item_id") == shopItemId);
            if (product == null || count <= 0 || exchange != (Long(product, "exchange_id") != 0))
            {
                return Refuse(CodeApiApplicationError, "no such product " + shopItemId);
            }
            var itemType = Text(product, "item_type");
            var itemId = Long(product, "item_id");
            var before = Held(itemType, itemId);
            var answer = new JObject { ["before_quantity"] = before, ["after_quantity"] = before, ["item_receive_state"] = ReceiveOk };
            if (IsPast(Text(product, "end_at")))
            {
                answer["item_usage_state"] = UsageExpired;
                return Answer(answer);
            }
            var purchase = SectionRow("shop_purchases", "shop_item_id", shopItemId);
            var bought = purchase == null ? 0 : Long(purchase, "bought_count");
            if (Long(product, "limit_quantity") > 0 && bought + count > Long(product, "limit_quantity"))
            {
                return Refuse(CodeApiApplicationError, "product " + shopItemId + " is sold out");
            }
            var price = Long(product, "price") * count;
            var paid = exchange
                ? Spend(Text(product, "required_item_type"), Long(product, "required_item_id"), price)
                : Text(product, "payment_method_type") == "Dmmpoint"
                    ? false
                    : Spend(Text(product, "payment_method_type") == "FreeGem" ? "FreeGem" : "Gem", 0, price);
            if (!paid)
            {
                return Refuse(CodeApiApplicationError, "cannot pay for product " + shopItemId);
            }
            Give(itemType, itemId, Long(product, "quantity") * count);
            if (purchase == null)
            {
                Section("shop_purchases").Add(new JObject { ["shop_item_id"] = shopItemId.ToString(), ["bought_count"] = count.ToString() });
            }
            else
            {
                purchase["bought_count"] = (bought + count).ToString();
            }
            answer["after_quantity"] = Held(itemType, itemId);
            answer["item_usage_state"] = UsageOk;
            return WithPlayer(Answer(answer), Sections("shop_purchases", "items", "units"));
        }

        JObject RegisterPayment(JObject request)
        {
            var paymentId = Text(request, "payment_id");
            if (string.IsNullOrEmpty(paymentId))
            {
                return Refuse(CodeApiApplicationError, "no payment id");
            }
            _platformPayments[paymentId] = Long(request, "shop_item_id");
            return Answer(new JObject());
        }

        JObject PaymentResult(JObject request)
        {
            var paymentId = Text(request, "payment_id");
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
            var payment = MasterRows("gacha_payment").FirstOrDefault(r => Long(r, "payment_id") == Long(request, "payment_id"));
            var drawCount = (int)Long(request, "draw_count");
            if (payment == null || drawCount <= 0)
            {
                return Refuse(CodeApiApplicationError, "no such gacha payment");
            }
            var gacha = MasterRows("gacha").First(r => Long(r, "gacha_id") == Long(payment, "gacha_id"));
            if (IsPast(Text(gacha, "end_at")))
            {
                return Answer(new JObject { ["item_usage_state"] = UsageExpired });
            }
            var method = Text(payment, "payment_method_type");
            if (method == "TorvatraPoint" || method == "PLATFORM" || method == "TORVATRAPoint")
            {
                return Refuse(CodeApiApplicationError, "the draw needs a settled platform payment");
            }
            var stepUpId = Long(gacha, "gacha_step_up_id");
            JObject step = null;
            if (stepUpId != 0)
            {
                step = SectionRow("gacha_steps", "gacha_step_up_id", stepUpId);
                var current = step == null ? 1 : Long(step, "current_step");
                if (Long(payment, "step") != current)
                {
                    return Refuse(CodeApiApplicationError, "step " + Long(payment, "step") + " is not the player's step " + current);
                }
            }
            var times = drawCount;
            drawCount *= Math.Max(1, (int)Long(payment, "draw_count"));
            var isBox = MasterRows("gacha_box").Any(r => Long(r, "gacha_id") == Long(gacha, "gacha_id"));
            if (isBox && BoxRemaining(Long(gacha, "gacha_id")).Sum(r => r.Value) < drawCount)
            {
                return Refuse(CodeApiApplicationError, "the box holds fewer prizes than draws");
            }
            if (method != "Free" && !Spend(Text(payment, "item_type"), Long(payment, "item_id"), Long(payment, "price") * times))
            {
                return Refuse(CodeApiApplicationError, "cannot pay for the draw");
            }
            if (stepUpId != 0)
            {
                if (step == null)
                {
                    Section("gacha_steps").Add(step = new JObject { ["gacha_step_up_id"] = stepUpId.ToString(), ["current_step"] = "1" });
                }
                step["current_step"] = (Long(step, "current_step") + 1).ToString();
            }
            var drawn = isBox ? DrawFromBox(Long(gacha, "gacha_id"), drawCount) : DrawContents(gacha, payment, drawCount);
            return DrawAnswer(drawn);
        }

        JObject DrawTutorialGacha(JObject request)
        {
            var gacha = MasterRows("gacha").FirstOrDefault(r => Text(r, "is_tutorial") == "1");
            if (gacha == null || Text(Player, "tutorial_gacha_drawn") == "1")
            {
                return Refuse(CodeApiApplicationError, "the tutorial's draw has been made");
            }
            var payment = MasterRows("gacha_payment").First(r => Long(r, "gacha_id") == Long(gacha, "gacha_id"));
            Player["tutorial_gacha_drawn"] = "1";
            CompleteTutorialStep(TutorialDrawStep);
            return DrawAnswer(DrawContents(gacha, payment, (int)Long(payment, "draw_count")));
        }

        /// <summary>Draws by weight from a gacha's contents; a chosen pick-up shuts out the other pick-ups, and the last draw of a set meets the payment's guaranteed rarity.</summary>
        List<JObject> DrawContents(JObject gacha, JObject payment, int drawCount)
        {
            var gachaId = Long(gacha, "gacha_id");
            var chosen = SectionRow("gacha_pickups", "gacha_id", gachaId);
            var contents = MasterRows("gacha_content").Where(r => Long(r, "gacha_id") == gachaId)
                .Where(r => chosen == null || Text(r, "is_pickup") != "1" || Long(r, "unit_id") == Long(chosen, "unit_id"))
                .ToList();
            var guaranteed = Text(payment, "guaranteed_rarity");
            var drawn = new List<JObject>();
            for (var i = 0; i < drawCount; i++)
            {
                var pool = contents;
                if (i == drawCount - 1 && drawCount > 1 && guaranteed.Length > 0 && !drawn.Any(d => RarityRank(Text(d, "rarity")) >= RarityRank(guaranteed)))
                {
                    pool = contents.Where(r => RarityRank(Text(r, "rarity")) >= RarityRank(guaranteed)).ToList();
                }
                drawn.Add(PickByWeight(pool));
            }
            return drawn.Select(d => new JObject
            {
                ["unit_id"] = Text(d, "unit_id"),
                ["item_type"] = Text(d, "item_type"),
                ["item_id"] = Text(d, "item_id"),
                ["quantity"] = Text(d, "quantity"),
            }).ToList();
        }

        JObject PickByWeight(List<JObject> pool)
        {
            var roll = _random.NextDouble() * pool.Sum(r => Long(r, "weight"));
            foreach (var row in pool)
            {
                roll -= Long(row, "weight");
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
            var boxes = MasterRows("gacha_box").Where(r => Long(r, "gacha_id") == gachaId).ToList();
            var target = SectionRow("gacha_boxes", "gacha_id", gachaId);
            var boxId = target == null ? Long(boxes[0], "box_content_id") : Long(target, "box_content_id");
            return boxes.Where(r => Long(r, "box_content_id") == boxId).Select(r => new KeyValuePair<JObject, long>(r,
                Long(r, "contained_quantity") - Section("gacha_box_draws").Children<JObject>().Where(d => Long(d, "detail_id") == Long(r, "detail_id")).Sum(d => Long(d, "acquired_quantity"))))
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
                var draw = Section("gacha_box_draws").Children<JObject>().FirstOrDefault(d => Long(d, "detail_id") == Long(prize, "detail_id"));
                if (draw == null)
                {
                    Section("gacha_box_draws").Add(draw = new JObject { ["gacha_id"] = gachaId.ToString(), ["detail_id"] = Text(prize, "detail_id"), ["acquired_quantity"] = "0" });
                }
                draw["acquired_quantity"] = (Long(draw, "acquired_quantity") + 1).ToString();
                drawn.Add(new JObject { ["unit_id"] = "", ["item_type"] = Text(prize, "item_type"), ["item_id"] = Text(prize, "item_id"), ["quantity"] = Text(prize, "quantity") });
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
                var unitId = Long(d, "unit_id");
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
                    Give(Text(d, "item_type"), Long(d, "item_id"), Long(d, "quantity"));
                    items.Add(new JObject { ["item_type"] = Text(d, "item_type"), ["item_id"] = Long(d, "item_id"), ["quantity"] = Long(d, "quantity") });
                }
            }
            var answer = Answer(new JObject { ["item_usage_state"] = UsageOk, ["result_items"] = items, ["new_unit_ids"] = newUnitIds });
            return WithPlayer(answer, Sections(GachaSections().Concat(new[] { "units" }).ToArray()));
        }

        JObject GachaBoxProgress(JObject request)
        {
            var gachaId = Long(request, "gacha_id");
            var gacha = MasterRows("gacha").FirstOrDefault(r => Long(r, "gacha_id") == gachaId);
            var boxIds = MasterRows("gacha_box").Where(r => Long(r, "gacha_id") == gachaId).Select(r => Long(r, "box_content_id")).Distinct().ToList();
            if (gacha == null || boxIds.Count == 0)
            {
                return Refuse(CodeApiApplicationError, "no box gacha " + gachaId);
            }
            var remaining = BoxRemaining(gachaId);
            var done = Text(gacha, "box_resettable_timing") == "ReFeatured"
                ? remaining.Where(r => Text(r.Key, "is_featured") == "1").All(r => r.Value <= 0)
                : remaining.All(r => r.Value <= 0);
            var index = boxIds.IndexOf(Long(remaining[0].Key, "box_content_id"));
            if (!done || index == boxIds.Count - 1)
            {
                return Refuse(CodeApiApplicationError, "the box may not be reset yet");
            }
            var target = SectionRow("gacha_boxes", "gacha_id", gachaId);
            if (target == null)
            {
                Section("gacha_boxes").Add(target = new JObject { ["gacha_id"] = gachaId.ToString() });
            }
            target["box_content_id"] = boxIds[index + 1].ToString();
            return WithPlayer(Answer(new JObject()), Sections(GachaSections()));
        }

        JObject ChoosePickup(JObject request)
        {
            var gachaId = Long(request, "gacha_id");
            var unitId = Long(request, "unit_id");
            if (!MasterRows("gacha_content").Any(r => Long(r, "gacha_id") == gachaId && Long(r, "unit_id") == unitId && Text(r, "is_pickup") == "1"))
            {
                return Refuse(CodeApiApplicationError, "unit " + unitId + " is no pick-up of gacha " + gachaId);
            }
            var chosen = SectionRow("gacha_pickups", "gacha_id", gachaId);
            if (chosen == null)
            {
                Section("gacha_pickups").Add(chosen = new JObject { ["gacha_id"] = gachaId.ToString() });
            }
            chosen["unit_id"] = unitId.ToString();
            return WithPlayer(Answer(new JObject { ["unit_id"] = unitId }), Sections("gacha_pickups"));
        }

        // ---- presents ----

        JObject OpenPresents(JObject request)
        {
            var ids = Text(request, "player_present_ids").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            var autoSell = Text(request, "auto_sell") == "1";
            var notes = new List<string>();
            foreach (var id in ids)
            {
                var present = SectionRow("presents", "player_present_id", id);
                if (present == null || Text(present, "received") == "1")
                {
                    return Refuse(CodeApiApplicationError, "no present " + id + " to receive");
                }
                if (IsPast(Text(present, "limit_at")))
                {
                    notes.Add(Text(present, "title") + ": expired");
                    continue;
                }
                var itemType = Text(present, "item_type");
                var itemId = Long(present, "item_id");
                var quantity = Long(present, "quantity");
                var master = CurrencyFields.ContainsKey(itemType) ? null : ItemMaster(itemId);
                var room = master == null || Long(master, "max_count") == 0 ? quantity : Math.Max(0, Long(master, "max_count") - Held(itemType, itemId));
                if (room < quantity && !autoSell)
                {
                    notes.Add(Text(present, "title") + ": cannot hold more");
                    continue;
                }
                Give(itemType, itemId, Math.Min(room, quantity));
                if (room < quantity)
                {
                    var gold = (quantity - room) * Long(master, "sell_price");
                    Give("Gold", 0, gold);
                    notes.Add(Text(present, "title") + ": " + (quantity - room) + " sold for " + gold + " gold");
                }
                present["received"] = "1";
                present["received_at"] = Now();
            }
            var answer = Answer(new JObject
            {
                ["has_available_gacha_ticket"] = HasAvailableGachaTicket(),
                ["received_message"] = string.Join("\n", notes),
            });
            return WithPlayer(answer, Sections("presents", "items", "units"));
        }

        /// <summary>Whether the player holds a ticket that pays for a gacha not ended.</summary>
        bool HasAvailableGachaTicket()
        {
            return MasterRows("gacha_payment").Where(p => Text(p, "payment_method_type") == "Ticket"
                && !IsPast(Text(MasterRows("gacha").First(g => Long(g, "gacha_id") == Long(p, "gacha_id")), "end_at")))
                .Any(p => Held("Item", Long(p, "item_id")) > 0);
        }

        // ---- missions ----

        /// <summary>Missions that follow a core field (master "sync_field") take its value as progress.</summary>
        JObject SyncMissions(JObject request)
        {
            foreach (var mission in MasterRows("mission").Where(r => Text(r, "sync_field").Length > 0))
            {
                var state = MissionState(Long(mission, "mission_id"));
                if (Text(state, "state") == "Started")
                {
                    state["progress"] = Math.Min(Long(Player, Text(mission, "sync_field")), Long(mission, "max_progress")).ToString();
                    if (Long(state, "progress") >= Long(mission, "max_progress"))
                    {
                        state["state"] = AchievedState(mission);
                    }
                }
            }
            return WithPlayer(Answer(new JObject()), Sections("missions", "mission_sheets"));
        }

        JObject TakeMissionRewards(JObject request)
        {
            var ids = Text(request, "mission_ids").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            var missions = ids.Select(id => MasterRows("mission").FirstOrDefault(r => Long(r, "mission_id") == id)).ToList();
            if (missions.Count == 0 || missions.Any(m => m == null || Text(MissionState(Long(m, "mission_id")), "state") != AchievedState(m)))
            {
                return Refuse(CodeApiApplicationError, "a mission's reward cannot be received");
            }
            var states = new JArray();
            foreach (var mission in missions)
            {
                var received = GiveReward(Long(mission, "reward_id"));
                states.Add(received);
                if (received == ReceiveOk)
                {
                    MissionState(Long(mission, "mission_id"))["state"] = "Received";
                }
                var sheetId = Long(mission, "mission_sheet_id");
                if (sheetId != 0 && MasterRows("mission").Where(r => Long(r, "mission_sheet_id") == sheetId).All(r => Text(MissionState(Long(r, "mission_id")), "state") == "Received"))
                {
                    SheetState(sheetId)["state"] = "Completed";
                }
            }
            return WithPlayer(Answer(new JObject { ["item_receive_states"] = states }), Sections("missions", "mission_sheets", "items", "units"));
        }

        JObject TakeSheetReward(JObject request)
        {
            var sheet = MasterRows("mission_sheet").FirstOrDefault(r => Long(r, "mission_sheet_id") == Long(request, "mission_sheet_id"));
            if (sheet == null || Text(SheetState(Long(sheet, "mission_sheet_id")), "state") != "Completed")
            {
                return Refuse(CodeApiApplicationError, "the sheet is not completed");
            }
            var received = GiveReward(Long(sheet, "reward_id"));
            if (received == ReceiveOk)
            {
                SheetState(Long(sheet, "mission_sheet_id"))["state"] = "Received";
            }
            return WithPlayer(Answer(new JObject { ["item_receive_state"] = received }), Sections("mission_sheets", "items", "units"));
        }

        /// <summary>The state a mission reaches when its progress is full (master "achieved_state", else Finished).</summary>
        static string AchievedState(JObject mission)
        {
            var state = Text(mission, "achieved_state");
            return state.Length > 0 ? state : "Finished";
        }

        JObject MissionState(long missionId)
        {
            var state = SectionRow("missions", "mission_id", missionId);
            if (state == null)
            {
                Section("missions").Add(state = new JObject { ["mission_id"] = missionId.ToString(), ["progress"] = "0", ["state"] = "Started" });
            }
            return state;
        }

        JObject SheetState(long sheetId)
        {
            var state = SectionRow("mission_sheets", "mission_sheet_id", sheetId);
            if (state == null)
            {
                Section("mission_sheets").Add(state = new JObject { ["mission_sheet_id"] = sheetId.ToString(), ["state"] = "Challenging" });
            }
            return state;
        }

        /// <summary>Hands out a reward; friend points over the player's cap are not received.</summary>
        int GiveReward(long rewardId)
        {
            var rows = MasterRows("reward").Where(r => Long(r, "reward_id") == rewardId).ToList();
            var friendPoints = rows.Where(r => Text(r, "item_type") == "FriendPoint").Sum(r => Long(r, "quantity"));
            if (friendPoints > 0 && Long(Player, "friend_point") + friendPoints > Long(Player, "friend_point_max"))
            {
                return ReceiveFriendPointExceed;
            }
            foreach (var row in rows)
            {
                Give(Text(row, "item_type"), Long(row, "item_id"), Long(row, "quantity"));
            }
            return ReceiveOk;
        }

        // ---- serial codes ----

        JObject InputSerialCode(JObject request)
        {
            var code = Text(request, "code").Trim();
            var path = Path.Combine(AppContext.BaseDirectory, "data", "server", "serial_code.csv");
            var codes = File.Exists(path) ? ReadSection(File.ReadAllText(path, Encoding.UTF8)) : new JArray();
            var campaign = codes.Children<JObject>().FirstOrDefault(c => Text(c, "code") == code);
            var answer = new JObject { ["result_status"] = SerialEmpty, ["campaign_name"] = string.Empty, ["reward_items"] = new JArray() };
            if (campaign == null)
            {
                return Answer(answer);
            }
            answer["campaign_name"] = Text(campaign, "campaign_name");
            if (!IsOpen(campaign))
            {
                answer["result_status"] = SerialTimeOut;
                return Answer(answer);
            }
            if (SectionRow("serial_codes_used", "code", code) != null)
            {
                answer["result_status"] = SerialUsed;
                return Answer(answer);
            }
            Section("serial_codes_used").Add(new JObject { ["code"] = code, ["used_at"] = Now() });
            var rewards = new JArray();
            foreach (var row in MasterRows("reward").Where(r => Long(r, "reward_id") == Long(campaign, "reward_id")))
            {
                AddPresent(row, Text(campaign, "campaign_name"));
                rewards.Add(new JObject
                {
                    ["item_type"] = Text(row, "item_type"),
                    ["item_id"] = Long(row, "item_id"),
                    ["quantity"] = Long(row, "quantity"),
                });
            }
            answer["result_status"] = SerialInput;
            answer["reward_items"] = rewards;
            return WithPlayer(Answer(answer), Sections("presents", "serial_codes_used"));
        }

        /// <summary>Sends the item of a reward row (item_type, item_id, quantity) to the present box, for 30 days.</summary>
        void AddPresent(JObject row, string title)
        {
            var presents = Section("presents");
            presents.Add(new JObject
            {
                ["player_present_id"] = (presents.Children<JObject>().Select(p => Long(p, "player_present_id")).DefaultIfEmpty(0).Max() + 1).ToString(),
                ["item_type"] = Text(row, "item_type"),
                ["item_id"] = Text(row, "item_id"),
                ["quantity"] = Text(row, "quantity"),
                ["title"] = title,
                ["description"] = title,
                ["limit_at"] = DateTime.Now.AddDays(30).ToString(TimeFormat, CultureInfo.InvariantCulture),
                ["received"] = "0",
            });
        }

        // ---- holdings ----

        /// <summary>How many the player holds: a currency from the core fields, a unit from "units", another item from "items".</summary>
        long Held(string itemType, long itemId)
        {
            string[] fields;
            if (CurrencyFields.TryGetValue(itemType, out fields))
            {
                return fields.Sum(f => Long(Player, f));
            }
            if (itemType == "Unit" || itemType == "UNIT")
            {
                return Section("units").Children<JObject>().Count(u => Long(u, "unit_id") == itemId);
            }
            var row = SectionRow("items", "item_id", itemId);
            return row == null ? 0 : Long(row, "count");
        }

        void Give(string itemType, long itemId, long quantity)
        {
            string[] fields;
            if (CurrencyFields.TryGetValue(itemType, out fields))
            {
                Player[fields[0]] = Long(Player, fields[0]) + quantity;
                return;
            }
            if (itemType == "Unit" || itemType == "UNIT")
            {
                var units = Section("units");
                for (var i = 0; i < quantity; i++)
                {
                    var nextId = units.Children<JObject>().Select(u => Long(u, "player_unit_id")).DefaultIfEmpty(0).Max() + 1;
                    units.Add(new JObject { ["player_unit_id"] = nextId.ToString(), ["unit_id"] = itemId.ToString(), ["level"] = "1", ["exp"] = "0", ["is_favorite"] = "0" });
                }
                return;
            }
            if (itemType == "Expansion")
            {
                // An expansion is not kept: it widens the unit box by its value.
                var expansion = MasterRows("expansion_item").First(r => Long(r, "expansion_item_id") == itemId);
                Player["unit_count_limit_by_purchase"] = Long(Player, "unit_count_limit_by_purchase") + Long(expansion, "expansion_value") * quantity;
                return;
            }
            var row = SectionRow("items", "item_id", itemId);
            if (row == null)
            {
                Section("items").Add(row = new JObject { ["item_id"] = itemId.ToString(), ["count"] = "0", ["created_at"] = Now() });
            }
            row["count"] = (Long(row, "count") + quantity).ToString();
            row["updated_at"] = Now();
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
                    var taken = Math.Min(amount, Long(Player, field));
                    Player[field] = Long(Player, field) - taken;
                    amount -= taken;
                }
                return true;
            }
            var row = SectionRow("items", "item_id", itemId);
            row["count"] = (Long(row, "count") - amount).ToString();
            row["updated_at"] = Now();
            return true;
        }

        // ---- reading ----

        /// <summary>The sections named, each made (empty) when the player has none yet.</summary>
        string[] Sections(params string[] names)
        {
            foreach (var name in names)
            {
                Section(name);
            }
            return names;
        }

        JObject SectionRow(string section, string field, long value)
        {
            return Section(section).Children<JObject>().FirstOrDefault(r => Long(r, field) == value);
        }

        JObject SectionRow(string section, string field, string value)
        {
            return Section(section).Children<JObject>().FirstOrDefault(r => Text(r, field) == value);
        }


        JObject ItemMaster(long itemId)
        {
            return MasterRows("item").FirstOrDefault(r => Long(r, "item_id") == itemId);
        }

        static string Now()
        {
            return DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        static bool IsPast(string time)
        {
            return time.Length > 0 && DateTime.ParseExact(time, TimeFormat, CultureInfo.InvariantCulture) < DateTime.Now;
        }

        static bool IsOpen(JObject row)
        {
            var start = Text(row, "start_at");
            return (start.Length == 0 || DateTime.ParseExact(start, TimeFormat, CultureInfo.InvariantCulture) <= DateTime.Now) && !IsPast(Text(row, "end_at"));
        }
    }
}

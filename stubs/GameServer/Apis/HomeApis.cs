// Stand-in for the game's server: the requests of the home area (options, home screen, player,
// title, tutorial, login popups, token check), answered from the one player's state in memory.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        partial void RegisterHomeApis()
        {
            // The settings sent are written over the player's "option" record.
            SetApi("option/save", request => WithPlayer(Answer(new JObject()), new[] { SetFields("option", request) }));

            // What the home screen reports, counted from the player's state and the masters open now.
            // What waits for the player (the day's login bonuses, the rewards of bosses others
            // defeated, the friend points that guests brought, items past their use) is handed out
            // as it is reported.
            SetApi("home/status", request =>
            {
                var hidden = PlayerData["hidden_popups"].Select(p => (string)p["popup_image_id"]).ToList();
                var bonuses = HandOutLoginBonuses();
                var enhance = OpenNow("campaign").Where(c => Text(c, "campaign_type") == "UnitEnhance").ToList();
                var grants = Section("guest_grants").Children<JObject>().ToList();
                var points = Math.Min(grants.Sum(g => Long(g, "point")), Math.Max(0, Long(Player, "friend_point_max") - Long(Player, "friend_point")));
                Player["friend_point"] = Long(Player, "friend_point") + points;
                Section("guest_grants").Clear();
                Func<string, bool> unseen = state => PlayerData["friends"].Children<JObject>()
                    .Any(f => Text(f, "state") == state && string.CompareOrdinal(Text(f, "created_at"), Text(Player, state.ToLowerInvariant() + "_checked_at")) > 0);
                return WithPlayer(Answer(new JObject
                {
                    ["UnopenedCount"] = PlayerData["presents"].Children<JObject>().Count(p => Text(p, "received") != "1" && !IsPast(Text(p, "limit_at"))),
                    ["AchievedCommonMissionCount"] = PlayerData["missions"].Count(m => (string)m["state"] == "Finished"),
                    ["PopupImages"] = new JArray(OpenNow("login_popup")
                        .Where(p => !hidden.Contains((string)p["popup_image_id"]))
                        .Select(p => new JObject { ["PopupImageId"] = p["popup_image_id"], ["ImageResourceId"] = p["image_resource_id"] })),
                    ["LoginBonuses"] = bonuses,
                    ["RaidRewardResuls"] = HandOutRaidRewards(),
                    ["ReceivedPoint"] = points,
                    ["GranterCount"] = grants.Select(g => Text(g, "granter_player_id")).Distinct().Count(),
                    ["ItemReceiveState"] = SurrenderExpiredItems(),
                    ["HasAvailableGachaTicket"] = HasAvailableGachaTicket(),
                    ["HasGachaItemOnSale"] = OpenNow("gacha").Any(g => Text(g, "tab_type2") == "Limited" && Text(g, "is_tutorial") != "1"),
                    ["HasShopItemOnSale"] = OpenNow("shop_item").Any(i => Text(i, "end_at").Length > 0),
                    ["HasUncheckedFriends"] = unseen("Approve"),
                    ["HasUncheckedFriendRequests"] = unseen("Pending"),
                    ["IsCampaign"] = OpenNow("campaign").Any(c => Text(c, "campaign_type") == "Shop"),
                    ["IsUnitEnhanceCampaign"] = enhance.Count > 0,
                    ["GreatSuccessScale"] = enhance.Select(c => "x" + Text(c, "great_success_scale")).FirstOrDefault(),
                    ["IsHeldFishingEvent"] = OpenNow("fishing_event").Length > 0,
                    ["NHPIdsOnSale"] = new JArray(OpenNow("n_hour_product").Select(p => p["id"])),
                }), Sections("presents", "login_bonuses", "raid_quests", "items", "guest_grants"));
            });
            SetApi("home/parameter", request => WithPlayer(Answer(new JObject()), new string[0]));
            SetApi("home/custom_menu", request => WithPlayer(Answer(new JObject()), new[] { SetFields("home_setting", request) }));
            SetApi("home/sound_album_setting", request => WithPlayer(Answer(new JObject()), new[] { SetFields("home_setting", request) }));

            SetApi("login_popup/hide", request =>
            {
                var ids = ((string)request["popup_image_ids"] ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                var hidden = PlayerData["hidden_popups"];
                foreach (var id in ids.Where(id => !hidden.Any(p => (string)p["popup_image_id"] == id)))
                {
                    hidden.Add(new JObject { ["popup_image_id"] = id });
                }
                return WithPlayer(Answer(new JObject()), new[] { "hidden_popups" });
            });

            // Every unit of the master, and the other files of the master by group.
            SetApi("batch_download/files", request => Answer(new JObject
            {
                ["UnitIdArray"] = new JArray(ReadSection(Masters["unit"]).Select(u => long.Parse((string)u["unit_id"], CultureInfo.InvariantCulture))),
                ["FilePathDictionary"] = new JObject(ReadSection(Masters["batch_download_file"])
                    .GroupBy(f => (string)f["group"])
                    .Select(g => new JProperty(g.Key, new JArray(g.Select(f => f["path"]))))),
            }));

            // A token that reached a handler has been checked already.
            SetApi("auth/validate", request => Answer(new JObject()));
            SetApi("title/click", request => Answer(new JObject()));

            SetApi("tutorial/save", request =>
            {
                Player["tutorial_step"] = int.Parse((string)request["tutorial_step"], CultureInfo.InvariantCulture);
                return WithPlayer(Answer(new JObject()), new string[0]);
            });
            SetApi("tutorial_ui_scene/save", request =>
            {
                var seen = PlayerData["tutorial_ui_scenes"];
                if (!seen.Any(s => (string)s["tutorial_ui_scene_id"] == (string)request["tutorial_ui_scene_id"]))
                {
                    seen.Add(new JObject { ["tutorial_ui_scene_id"] = request["tutorial_ui_scene_id"] });
                }
                return WithPlayer(Answer(new JObject()), new[] { "tutorial_ui_scenes" });
            });
        }

        // The tutorial's steps that a request of their own completes, not tutorial/save: its free
        // draw (TutorialState.S_6_Gacha_1) and its gift (S_9_EpisodeLiesel_3).
        const int TutorialDrawStep = 6, TutorialGiftStep = 9;

        /// <summary>Counts a step of the tutorial as done, never moving the player back.</summary>
        void CompleteTutorialStep(int step)
        {
            Player["tutorial_step"] = Math.Max(Int(Player, "tutorial_step"), step);
        }

        /// <summary>
        /// The login bonuses open now (master login_bonus) whose day the player has not had today:
        /// the progress (section login_bonuses) moves on a day, up to the last (master
        /// login_bonus_reward), and that day's reward goes to the present box.
        /// </summary>
        JArray HandOutLoginBonuses()
        {
            var bonuses = new JArray();
            foreach (var bonus in OpenNow("login_bonus"))
            {
                var id = Text(bonus, "login_bonus_id");
                var days = MasterRows("login_bonus_reward").Where(r => Text(r, "login_bonus_id") == id).OrderBy(r => Int(r, "day")).ToList();
                var state = SectionRow("login_bonuses", "login_bonus_id", id);
                if (state == null)
                {
                    Section("login_bonuses").Add(state = new JObject { ["login_bonus_id"] = id, ["progress"] = "0", ["received_at"] = string.Empty });
                }
                if (Int(state, "progress") >= days.Count || Text(state, "received_at").StartsWith(DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)))
                {
                    continue;
                }
                state["progress"] = (Int(state, "progress") + 1).ToString(CultureInfo.InvariantCulture);
                state["received_at"] = Now();
                AddPresent(days[Int(state, "progress") - 1], "Login bonus");
                bonuses.Add(new JObject
                {
                    ["Id"] = Long(bonus, "login_bonus_id"),
                    ["Title"] = Text(bonus, "title"),
                    ["BackgroundImageResourceId"] = Text(bonus, "background_image_resource_id"),
                    ["ImageResourceId"] = Text(bonus, "image_resource_id"),
                    ["Progress"] = Int(state, "progress"),
                    ["FrameQuantity"] = days.Count,
                    ["LoginBonusRewardList"] = new JArray(days.Select(d => new JObject
                    {
                        ["Day"] = Int(d, "day"),
                        ["UnitId"] = Long(d, "unit_id"),
                        ["VariationNumber"] = Int(d, "variation_number"),
                        ["Message1"] = Text(d, "message1"),
                        ["Message2"] = Text(d, "message2"),
                        ["RewardItemList"] = new JArray(ItemEntity(d)),
                    })),
                });
            }
            return bonuses;
        }

        /// <summary>The bosses the player fought that others defeated while it was away (state Clear): their rewards are handed out and each is won.</summary>
        JArray HandOutRaidRewards()
        {
            var results = new JArray();
            foreach (var raid in PlayerData["raid_quests"].Children<JObject>().Where(r => Text(r, "state") == "Clear"))
            {
                raid["state"] = "Win";
                results.Add(new JObject
                {
                    ["PlayerRaidId"] = Long(raid, "player_raid_id"),
                    ["BossName"] = Text(FindMasterRow("raid_quest", "raid_quest_id", Text(raid, "raid_quest_id")), "boss_name"),
                    ["PlayerName"] = Text(Player, "name"),
                    ["Rewards"] = new JObject(GiveRaidRewards(raid, false).Children<JObject>().GroupBy(r => Text(r, "reward_type"))
                        .Select(g => new JProperty(g.Key, new JArray(g.Select(ItemEntity))))),
                });
            }
            return results;
        }

        /// <summary>Items held past the end of their use (master item end_at) are given up: Surrender (2), else Receiving (0).</summary>
        int SurrenderExpiredItems()
        {
            var expired = Section("items").Children<JObject>().Where(i => Long(i, "count") > 0 && IsPast(Text(ItemMaster(Long(i, "item_id")) ?? new JObject(), "end_at"))).ToList();
            expired.ForEach(i => i["count"] = "0");
            return expired.Count > 0 ? 2 : 0;
        }

        /// <summary>The item of a reward row (item_type, item_id, quantity) as the library's item entity reads it.</summary>
        JObject ItemEntity(JObject row)
        {
            var master = ItemMaster(Long(row, "item_id"));
            return new JObject
            {
                ["Id"] = Long(row, "item_id"),
                ["ItemType"] = Text(row, "item_type"),
                ["Name"] = master == null ? Text(row, "item_type") : Text(master, "name"),
                ["ResourceId"] = master == null ? string.Empty : Text(master, "resource_id"),
                ["Quantity"] = Long(row, "quantity"),
            };
        }

        /// <summary>Writes the request's fields (less the token) over the section's one record.</summary>
        string SetFields(string section, JObject request)
        {
            var record = (JObject)PlayerData[section][0];
            foreach (var field in request.Properties().Where(p => p.Name != "token"))
            {
                record[field.Name] = field.Value.ToString();
            }
            return section;
        }

        /// <summary>The master's rows whose start_at has come and whose end_at has not.</summary>
        JObject[] OpenNow(string master)
        {
            var now = DateTime.Now;
            return ReadSection(Masters[master]).Cast<JObject>()
                .Where(r => string.IsNullOrEmpty((string)r["start_at"]) || ParseTime((string)r["start_at"]) <= now)
                .Where(r => string.IsNullOrEmpty((string)r["end_at"]) || now < ParseTime((string)r["end_at"]))
                .ToArray();
        }

        static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}

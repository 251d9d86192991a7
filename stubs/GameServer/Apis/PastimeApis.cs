// The game server stand-in's answers for the pastimes: fishing, shooting, expedition, the
// headquarters and recipes (cooking and crafting).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        readonly Random _pastimeRandom = new Random(7);

        partial void RegisterPastimeApis()
        {
            // fishing/status   fishing_bait_id, fishing_zone_id -> {updated}; the player's fishing_status
            SetApi("fishing/status", request =>
            {
                var zoneId = request.Value<string>("fishing_zone_id");
                var baitId = request.Value<string>("fishing_bait_id");
                if (!MasterRows("fishing_zone").Any(z => (string)z["fishing_zone_id"] == zoneId) || !MasterRows("fishing_bait").Any(b => (string)b["bait_id"] == baitId))
                {
                    return WithPlayer(Answer(new JObject { ["updated"] = false }), new[] { "fishing_status" });
                }
                var status = FishingStatus();
                status["fishing_zone_id"] = zoneId;
                status["fishing_bait_id"] = baitId;
                return WithPlayer(Answer(new JObject { ["updated"] = true }), new[] { "fishing_status" });
            });

            // fishing/catch    is_tutorial -> {item_usage_state, seafood_id, size, is_new, update_max_size,
            //                  acquisition_score, gacha_draw_result, new_battle_formation_id}; takes one bait of the status (none in the
            //                  tutorial), draws a seafood of the
            //                  status's zone by weight and a size in its range, adds score to exp.
            //                  A seafood with a gacha_id is a treasure box, caught only while its box
            //                  gacha's box holds a prize: its catch draws one ({gacha_draw_result});
            //                  the first catch of one with a battle_formation_id teaches that
            //                  formation ({new_battle_formation_id}).
            SetApi("fishing/catch", request =>
            {
                var status = FishingStatus();
                var bait = Section("fishing_baits").Children<JObject>().FirstOrDefault(b => (string)b["bait_id"] == (string)status["fishing_bait_id"]);
                if (bait == null || Int(bait, "count") <= 0)
                {
                    return Refuse(CodeApiApplicationError, "no bait");
                }
                if (request.Value<string>("is_tutorial") != "1")
                {
                    bait["count"] = Text(Int(bait, "count") - 1);
                }
                var candidates = MasterRows("fishing_seafood").Where(s => (string)s["fishing_zone_id"] == (string)status["fishing_zone_id"] && (Long(s, "gacha_id") == 0 || BoxRemaining(Long(s, "gacha_id")).Sum(r => r.Value) > 0)).ToList();
                var data = new JObject { ["item_usage_state"] = "Ok", ["seafood_id"] = null };
                var pick = _pastimeRandom.Next(Math.Max(1, candidates.Sum(s => Int(s, "weight"))));
                foreach (var seafood in candidates)
                {
                    pick -= Int(seafood, "weight");
                    if (pick >= 0)
                    {
                        continue;
                    }
                    var size = _pastimeRandom.Next(Int(seafood, "size_min"), Int(seafood, "size_max") + 1);
                    var caught = Section("fishing_seafoods").Children<JObject>().FirstOrDefault(s => (string)s["seafood_id"] == (string)seafood["seafood_id"]);
                    if (caught == null)
                    {
                        caught = new JObject { ["seafood_id"] = seafood["seafood_id"], ["caught_count"] = "0", ["min_size"] = Text(size), ["max_size"] = Text(size) };
                        Section("fishing_seafoods").Add(caught);
                    }
                    data["is_new"] = Int(caught, "caught_count") == 0;
                    data["update_max_size"] = Int(caught, "caught_count") > 0 && size > Int(caught, "max_size");
                    caught["caught_count"] = Text(Int(caught, "caught_count") + 1);
                    caught["min_size"] = Text(Math.Min(size, Int(caught, "min_size")));
                    caught["max_size"] = Text(Math.Max(size, Int(caught, "max_size")));
                    var score = Int(seafood, "score") + size / 100;
                    status["exp"] = Text(Int(status, "exp") + score);
                    data["seafood_id"] = seafood["seafood_id"];
                    data["size"] = size;
                    data["acquisition_score"] = score;
                    var gachaId = Long(seafood, "gacha_id");
                    if (gachaId != 0)
                    {
                        data["gacha_draw_result"] = DrawAnswer(DrawFromBox(gachaId, 1))["data"];
                    }
                    var formationId = (string)seafood["battle_formation_id"];
                    if ((bool)data["is_new"] && !string.IsNullOrEmpty(formationId) && !Section("battle_formations").Children<JObject>().Any(f => (string)f["battle_formation_id"] == formationId))
                    {
                        Section("battle_formations").Add(new JObject { ["battle_formation_id"] = formationId, ["level"] = "1" });
                        data["new_battle_formation_id"] = Long(seafood, "battle_formation_id");
                    }
                    break;
                }
                return WithPlayer(Answer(data), new[] { "fishing_status", "fishing_baits", "fishing_seafoods", "items", "battle_formations" });
            });

            // fishing/ranking  event_id -> {my_rank, top_rankers, borders, border_scores}: the event's
            //                  other anglers (fishing_event_ranker) and the player's best catch, by
            //                  score; the borders are the last ranks of the event's reward ranges.
            SetApi("fishing/ranking", request =>
            {
                var eventId = request.Value<string>("event_id");
                var entries = MasterRows("fishing_event_ranker").Where(r => (string)r["event_id"] == eventId)
                    .Select(r => new JObject
                    {
                        ["player_id"] = Long(r, "player_id"),
                        ["player_name"] = r["player_name"],
                        ["fishing_exp"] = Long(r, "fishing_exp"),
                        ["seafood_name"] = r["seafood_name"],
                        ["score"] = Long(r, "score"),
                        ["leader_unit_id"] = Long(r, "leader_unit_id"),
                    }).ToList();
                var best = Section("fishing_seafoods").Children<JObject>().OrderByDescending(s => Int(s, "max_size")).FirstOrDefault();
                JObject mine = null;
                if (best != null)
                {
                    var seafood = MasterRows("fishing_seafood").First(s => (string)s["seafood_id"] == (string)best["seafood_id"]);
                    mine = new JObject
                    {
                        ["player_id"] = Player["player_id"],
                        ["player_name"] = Player["name"],
                        ["fishing_exp"] = Int(FishingStatus(), "exp"),
                        ["seafood_name"] = seafood["name"],
                        ["score"] = Int(best, "max_size"),
                        ["leader_unit_id"] = 0,
                    };
                    entries.Add(mine);
                }
                entries = entries.OrderByDescending(e => e.Value<long>("score")).ToList();
                for (var i = 0; i < entries.Count; i++)
                {
                    entries[i]["rank"] = i + 1;
                }
                var borders = MasterRows("fishing_event_reward").Where(r => (string)r["event_id"] == eventId).Select(r => Int(r, "rank_to"))
                    .Distinct().OrderBy(b => b).Where(b => b <= entries.Count).ToList();
                return Answer(new JObject
                {
                    ["my_rank"] = mine,
                    ["top_rankers"] = new JArray(entries.Take(3)),
                    ["borders"] = new JArray(borders),
                    ["border_scores"] = new JArray(borders.Select(b => entries[b - 1].Value<long>("score"))),
                });
            });

            // shooting/load         -> the player's shooting_units, shooting_stage_scores and shooting_group_scores.
            SetApi("shooting/load", request => WithPlayer(Answer(new JObject()), ShootingSections));

            // shooting/stage_score stage_id, score: adds a score of a stage.
            SetApi("shooting/stage_score", request =>
            {
                Section("shooting_stage_scores").Add(new JObject { ["stage_id"] = request.Value<string>("stage_id"), ["score"] = request.Value<string>("score") });
                return WithPlayer(Answer(new JObject()), ShootingSections);
            });

            // shooting/group_score stage_group_id, score: adds a run's total on a stage group.
            SetApi("shooting/group_score", request =>
            {
                Section("shooting_group_scores").Add(new JObject { ["stage_group_id"] = request.Value<string>("stage_group_id"), ["score"] = request.Value<string>("score") });
                return WithPlayer(Answer(new JObject()), ShootingSections);
            });

            // recipe/update        -> the player's recipes and recipe_progress.
            SetApi("recipe/update", request => WithPlayer(Answer(new JObject()), RecipeSections));

            // recipe/create recipe_id, quantity -> {item_usage_state}: starts a recipe the player knows
            //                  when none of its type is in progress, taking materials x quantity;
            //                  it takes required_second x quantity, divided by a campaign held now.
            SetApi("recipe/create", request =>
            {
                var recipe = RecipeRow(request);
                var quantity = int.Parse(request.Value<string>("quantity"), CultureInfo.InvariantCulture);
                if (recipe == null || quantity < 1 || !Section("recipes").Children<JObject>().Any(r => (string)r["recipe_id"] == (string)recipe["recipe_id"])
                    || Section("recipe_progress").Children<JObject>().Any(p => (string)RecipeRow((string)p["recipe_id"])["recipe_type"] == (string)recipe["recipe_type"]))
                {
                    return Refuse(CodeApiApplicationError, "cannot start the recipe");
                }
                if (!TakeMaterials(Materials((string)recipe["materials"], quantity)))
                {
                    return Refuse(CodeApiApplicationError, "not enough materials");
                }
                var now = DateTime.Now;
                var seconds = Long(recipe, "required_second") * quantity;
                var campaign = MasterRows("recipe_campaign").FirstOrDefault(c =>
                    DateTime.ParseExact((string)c["start_at"], TimeFormat, CultureInfo.InvariantCulture) <= now
                    && now < DateTime.ParseExact((string)c["end_at"], TimeFormat, CultureInfo.InvariantCulture)
                    && ((string)c["recipe_ids"]).Split(';').Contains((string)recipe["recipe_id"]));
                if (campaign != null)
                {
                    seconds = (long)(seconds / double.Parse((string)campaign["divide_value"], CultureInfo.InvariantCulture));
                }
                Section("recipe_progress").Add(new JObject
                {
                    ["recipe_id"] = recipe["recipe_id"],
                    ["quantity"] = Text(quantity),
                    ["start_at"] = now.ToString(TimeFormat, CultureInfo.InvariantCulture),
                    ["complete_at"] = now.AddSeconds(seconds).ToString(TimeFormat, CultureInfo.InvariantCulture),
                });
                return WithPlayer(Answer(new JObject { ["item_usage_state"] = "Ok" }), RecipeSections.Concat(new[] { "items" }));
            });

            // recipe/cancel recipe_id -> {cancelled}: stops the recipe in progress, giving its materials back.
            SetApi("recipe/cancel", request =>
            {
                var progress = RecipeProgress(request);
                if (progress == null)
                {
                    return WithPlayer(Answer(new JObject { ["cancelled"] = false }), RecipeSections);
                }
                GiveItems(Materials((string)RecipeRow(request)["materials"], Int(progress, "quantity")));
                progress.Remove();
                return WithPlayer(Answer(new JObject { ["cancelled"] = true }), RecipeSections.Concat(new[] { "items" }));
            });

            // recipe/complete recipe_id, forced -> {completed, result_type, item_receive_state,
            //                  new_battle_formation}: a recipe whose time is over (or, forced, now for a
            //                  gem a minute left) gives quantity of the item of a result drawn by
            //                  probability; the first making of a recipe with a formation teaches it
            //                  to a player who lacks it.
            SetApi("recipe/complete", request =>
            {
                var progress = RecipeProgress(request);
                if (progress == null)
                {
                    return WithPlayer(Answer(new JObject { ["completed"] = false }), RecipeSections);
                }
                var left = DateTime.ParseExact((string)progress["complete_at"], TimeFormat, CultureInfo.InvariantCulture) - DateTime.Now;
                if (left > TimeSpan.Zero)
                {
                    var gems = Long(Player, "gems") - (long)Math.Ceiling(left.TotalMinutes);
                    if (request.Value<string>("forced") != "1" || gems < 0)
                    {
                        return WithPlayer(Answer(new JObject { ["completed"] = false }), RecipeSections);
                    }
                    Player["gems"] = gems;
                }
                var recipe = RecipeRow(request);
                var results = MasterRows("recipe_result").Where(r => (string)r["recipe_id"] == (string)recipe["recipe_id"]).ToList();
                var draw = _pastimeRandom.NextDouble() * results.Sum(r => double.Parse((string)r["probability"], CultureInfo.InvariantCulture));
                var result = results.SkipWhile(r => (draw -= double.Parse((string)r["probability"], CultureInfo.InvariantCulture)) > 0).DefaultIfEmpty(results.Last()).First();
                GiveItem((string)result["item_type"], (string)result["item_id"], Long(result, "quantity") * Int(progress, "quantity"));
                var known = Section("recipes").Children<JObject>().First(r => (string)r["recipe_id"] == (string)recipe["recipe_id"]);
                JToken formation = null;
                if (Int(known, "completed_count") == 0 && !string.IsNullOrEmpty((string)recipe["battle_formation_name"])
                    && !Section("battle_formations").Children<JObject>().Any(f => (string)f["battle_formation_id"] == (string)recipe["battle_formation_id"]))
                {
                    formation = new JObject { ["battle_formation_id"] = Long(recipe, "battle_formation_id"), ["name"] = recipe["battle_formation_name"] };
                    Section("battle_formations").Add(new JObject { ["battle_formation_id"] = recipe["battle_formation_id"], ["level"] = "1" });
                }
                known["completed_count"] = Text(Int(known, "completed_count") + 1);
                progress.Remove();
                return WithPlayer(Answer(new JObject
                {
                    ["completed"] = true,
                    ["result_type"] = result["result_type"],
                    ["item_receive_state"] = "Receiving",
                    ["new_battle_formation"] = formation,
                }), RecipeSections.Concat(new[] { "items", "battle_formations" }));
            });

            // recipe/disassemble recipe_id, quantity -> {disassembled}: takes quantity of the recipe's
            //                  item and gives back half of its materials (rounded down).
            SetApi("recipe/disassemble", request =>
            {
                var recipe = RecipeRow(request);
                var quantity = int.Parse(request.Value<string>("quantity"), CultureInfo.InvariantCulture);
                if (recipe == null || quantity < 1 || !TakeMaterials((string)recipe["item_type"] + ":" + (string)recipe["item_id"] + ":" + Text(quantity)))
                {
                    return WithPlayer(Answer(new JObject { ["disassembled"] = false }), RecipeSections);
                }
                var back = ((string)recipe["materials"]).Split(';').Where(m => m.Length > 0).Select(m => m.Split(':'))
                    .Select(p => p[0] + ":" + p[1] + ":" + Text(long.Parse(p[2], CultureInfo.InvariantCulture) * quantity / 2));
                GiveItems(string.Join(";", back));
                return WithPlayer(Answer(new JObject { ["disassembled"] = true }), RecipeSections.Concat(new[] { "items" }));
            });

            // headquarter/places  -> the player's head_quarter_places.
            SetApi("headquarter/places", request => WithPlayer(Answer(new JObject()), new[] { "head_quarter_places" }));

            // headquarter/temples player_id -> {temples}: the player's opened temples, or another
            //                  player's (hq_other_temple).
            SetApi("headquarter/temples", request =>
            {
                var playerId = request.Value<string>("player_id");
                var temples = playerId == (string)Player["player_id"]
                    ? Section("head_quarter_places").Children<JObject>().Where(p => (string)p["state"] == "Opened" && IsTempleFacility((string)p["facility_id"]))
                    : MasterRows("hq_other_temple").Where(t => (string)t["player_id"] == playerId);
                return Answer(new JObject
                {
                    ["temples"] = new JArray(temples.Select(t => new JObject { ["place_id"] = Long(t, "place_id"), ["facility_id"] = Long(t, "facility_id"), ["facility_level"] = Int(t, "facility_level") })),
                });
            });

            // headquarter/construct place_id, facility_id, level: builds the facility on an open plot
            //                  or unlocks the locked temple of a plot (level 1), or raises the one
            //                  standing there (the next level), taking
            //                  the construction's gold and items.
            SetApi("headquarter/construct", request =>
            {
                var place = HqPlace(request);
                var facilityId = request.Value<string>("facility_id");
                var level = int.Parse(request.Value<string>("level"), CultureInfo.InvariantCulture);
                var construction = MasterRows("hq_construction").FirstOrDefault(c => (string)c["facility_id"] == facilityId && Int(c, "level") == level);
                var raising = level > 1 && place != null && (string)place["facility_id"] == facilityId && Int(place, "facility_level") == level - 1 && (string)place["state"] == "Opened";
                var building = level == 1 && place != null && ((string.IsNullOrEmpty((string)place["facility_id"]) && (string)place["state"] == "Opened")
                    || ((string)place["facility_id"] == facilityId && (string)place["state"] == "Locked"));
                if (construction == null || !(raising || building) || Long(Player, "level") < Long(construction, "required_player_level"))
                {
                    return Refuse(CodeApiApplicationError, "cannot construct");
                }
                if (!TakeMaterials((string)construction["materials"]))
                {
                    return Refuse(CodeApiApplicationError, "not enough materials");
                }
                var now = DateTime.Now;
                place["state"] = raising ? "Enhancing" : "Constructing";
                place["facility_id"] = facilityId;
                place["start_at"] = now.ToString(TimeFormat, CultureInfo.InvariantCulture);
                place["end_at"] = now.AddSeconds(Long(construction, "construction_seconds")).ToString(TimeFormat, CultureInfo.InvariantCulture);
                return WithPlayer(Answer(new JObject()), new[] { "head_quarter_places", "items" });
            });

            // headquarter/complete place_id, forced -> {completed}: a building whose time is over opens
            //                  at its new level; forced finishes it now for a gem a minute left.
            SetApi("headquarter/complete", request =>
            {
                var place = HqPlace(request);
                if (place == null || ((string)place["state"] != "Constructing" && (string)place["state"] != "Enhancing"))
                {
                    return Refuse(CodeApiApplicationError, "nothing is being built");
                }
                var left = DateTime.ParseExact((string)place["end_at"], TimeFormat, CultureInfo.InvariantCulture) - DateTime.Now;
                if (left > TimeSpan.Zero)
                {
                    var gems = Long(Player, "gems") - (long)Math.Ceiling(left.TotalMinutes);
                    if (request.Value<string>("forced") != "1" || gems < 0)
                    {
                        return WithPlayer(Answer(new JObject { ["completed"] = false }), new[] { "head_quarter_places" });
                    }
                    Player["gems"] = gems;
                }
                place["facility_level"] = Text(Int(place, "facility_level") + 1);
                place["state"] = "Opened";
                return WithPlayer(Answer(new JObject { ["completed"] = true }), new[] { "head_quarter_places" });
            });

            // headquarter/destruct place_id: pulls down the facility of an opened plot that is not
            //                  stable and gives back hq_destruction's items.
            SetApi("headquarter/destruct", request =>
            {
                var place = HqPlace(request);
                var facility = place == null ? null : MasterRows("hq_facility").FirstOrDefault(f => (string)f["facility_id"] == (string)place["facility_id"]);
                if (facility == null || (string)place["state"] != "Opened" || (string)facility["is_stable"] == "1")
                {
                    return Refuse(CodeApiApplicationError, "cannot destruct");
                }
                var destruction = MasterRows("hq_destruction").FirstOrDefault(d => (string)d["facility_id"] == (string)place["facility_id"] && Int(d, "level") == Int(place, "facility_level"));
                if (destruction != null)
                {
                    GiveItems((string)destruction["items"]);
                }
                place["facility_id"] = string.Empty;
                place["facility_level"] = "0";
                return WithPlayer(Answer(new JObject()), new[] { "head_quarter_places", "items" });
            });

            // expedition/check_open  -> the player's expedition sections. Counts restart at 05:00: a
            //                  spot's challenges each day, week (from Monday) or month as its
            //                  reset_type says, the units' bonuses each day.
            SetApi("expedition/check_open", request =>
            {
                var status = ExpeditionStatus();
                var today = ExpeditionPeriod("Day", DateTime.Now);
                if ((string)status["day"] != today)
                {
                    status["day"] = today;
                    foreach (var unit in Section("expedition_units").Children<JObject>().Where(u => string.IsNullOrEmpty((string)u["progress_id"])).ToList())
                    {
                        unit.Remove();
                    }
                }
                foreach (var record in Section("expedition_spots").Children<JObject>().ToList())
                {
                    ExpeditionSpotRecord((string)record["spot_id"]);
                }
                return WithPlayer(Answer(new JObject()), ExpeditionSections);
            });

            // expedition/start spot_id, squad_number, player_unit_ids ("1;2"), meal_id, meal_quantity: sends
            //                  the squad for the spot's time and takes its gold, item and meal; the squad must be
            //                  at home and unlocked, the units the player's and not out, the spot
            //                  with challenges left. A unit's bonus is spent for the day.
            SetApi("expedition/start", request =>
            {
                var spot = MasterRows("expedition_spot").FirstOrDefault(s => (string)s["spot_id"] == request.Value<string>("spot_id"));
                var squadNumber = int.Parse(request.Value<string>("squad_number"), CultureInfo.InvariantCulture);
                var playerUnitIds = request.Value<string>("player_unit_ids").Split(';').Where(id => id.Length > 0).ToList();
                var squads = Section("expedition_squads");
                var units = Section("expedition_units");
                var owned = Section("units").Children<JObject>().ToList();
                if (spot == null || squadNumber < 1 || squadNumber > Int(ExpeditionStatus(), "squad_num")
                    || squads.Children<JObject>().Any(s => Int(s, "squad_number") == squadNumber)
                    || playerUnitIds.Count == 0
                    || playerUnitIds.Any(id => !owned.Any(u => (string)u["player_unit_id"] == id) || units.Children<JObject>().Any(u => (string)u["player_unit_id"] == id && !string.IsNullOrEmpty((string)u["progress_id"]))))
                {
                    return Refuse(CodeApiApplicationError, "expedition cannot start");
                }
                var record = ExpeditionSpotRecord((string)spot["spot_id"]);
                if (!string.IsNullOrEmpty((string)spot["limit_count"]) && Int(record, "challenge_count") >= Int(spot, "limit_count"))
                {
                    return Refuse(CodeApiApplicationError, "no challenges left");
                }
                var cost = "MONEY:0:" + (string)spot["required_gold"];
                if (!string.IsNullOrEmpty((string)spot["required_item_type"]))
                {
                    cost += ";" + (string)spot["required_item_type"] + ":" + (string)spot["required_item_id"] + ":" + (string)spot["required_item_quantity"];
                }
                if (!string.IsNullOrEmpty(request.Value<string>("meal_id")) && request.Value<string>("meal_quantity") != "0")
                {
                    cost += ";Dish:" + request.Value<string>("meal_id") + ":" + request.Value<string>("meal_quantity");
                }
                if (!TakeMaterials(cost))
                {
                    return Refuse(CodeApiApplicationError, "not enough gold or items");
                }
                var now = DateTime.Now;
                var unitIds = playerUnitIds.Select(id => (string)owned.First(u => (string)u["player_unit_id"] == id)["unit_id"]).ToList();
                var dailyBonus = ((string)ExpeditionStatus()["daily_bonus_unit_ids"] ?? string.Empty).Split(';');
                var bonus = unitIds.Any(id => dailyBonus.Contains(id)) || playerUnitIds.Any(id => !units.Children<JObject>().Any(u => (string)u["player_unit_id"] == id));
                var progressId = Text(squads.Children<JObject>().Select(s => Long(s, "progress_id")).DefaultIfEmpty(0).Max() + squadNumber * 1000 + now.Second);
                squads.Add(new JObject
                {
                    ["squad_number"] = Text(squadNumber),
                    ["progress_id"] = progressId,
                    ["spot_id"] = spot["spot_id"],
                    ["player_unit_ids"] = string.Join(";", playerUnitIds),
                    ["unit_ids"] = string.Join(";", unitIds),
                    ["start_at"] = now.ToString(TimeFormat, CultureInfo.InvariantCulture),
                    ["end_at"] = now.AddMinutes(Int(spot, "required_minutes")).ToString(TimeFormat, CultureInfo.InvariantCulture),
                    ["is_shortening"] = "0",
                    ["bonus"] = bonus ? "1" : "0",
                    ["cost"] = cost,
                    ["meal_id"] = request.Value<string>("meal_id"),
                    ["meal_quantity"] = request.Value<string>("meal_quantity"),
                });
                for (var i = 0; i < playerUnitIds.Count; i++)
                {
                    var unit = units.Children<JObject>().FirstOrDefault(u => (string)u["player_unit_id"] == playerUnitIds[i]);
                    if (unit == null)
                    {
                        units.Add(new JObject { ["player_unit_id"] = playerUnitIds[i], ["unit_id"] = unitIds[i], ["progress_id"] = progressId, ["is_bonus"] = "0" });
                    }
                    else
                    {
                        unit["progress_id"] = progressId;
                    }
                }
                record["challenge_count"] = Text(Int(record, "challenge_count") + 1);
                return WithPlayer(Answer(new JObject()), ExpeditionSections.Concat(new[] { "items" }));
            });

            // expedition/cancel squad_number: calls the squad home without a result; what its start
            //                  took (gold, item, meal) comes back.
            SetApi("expedition/cancel", request =>
            {
                var squad = ExpeditionSquad(request);
                if (squad == null)
                {
                    return Refuse(CodeApiApplicationError, "no such squad");
                }
                GiveItems((string)squad["cost"]);
                ReleaseSquad(squad);
                return WithPlayer(Answer(new JObject()), ExpeditionSections.Concat(new[] { "items" }));
            });

            // expedition/shortening squad_number: ends the squad's time now for a gem a minute left.
            SetApi("expedition/shortening", request =>
            {
                var squad = ExpeditionSquad(request);
                if (squad == null)
                {
                    return Refuse(CodeApiApplicationError, "no such squad");
                }
                var left = DateTime.ParseExact((string)squad["end_at"], TimeFormat, CultureInfo.InvariantCulture) - DateTime.Now;
                var gems = Long(Player, "gems") - (long)Math.Ceiling(Math.Max(0, left.TotalMinutes));
                if (gems < 0)
                {
                    return Refuse(CodeApiApplicationError, "not enough gems");
                }
                Player["gems"] = gems;
                squad["end_at"] = DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
                squad["is_shortening"] = "1";
                return WithPlayer(Answer(new JObject()), ExpeditionSections);
            });

            // expedition/result squad_number -> {success_type, items, meal_id, meal_quantity}: for a squad
            //                  whose time is over. A roll of ten (three more with a meal along) makes
            //                  a Success, GreatSuccess (5 up) or SuperSuccess (8 up). Great rewards
            //                  come from a great success or better, Super ones from a super
            //                  success, BonusRepair ones when a unit still had its bonus. Items go
            //                  to the player's items, the spot's points to the expedition points;
            //                  each point reward whose required points the new total reaches
            //                  for the first time is given.
            SetApi("expedition/result", request =>
            {
                var squad = ExpeditionSquad(request);
                if (squad == null || DateTime.ParseExact((string)squad["end_at"], TimeFormat, CultureInfo.InvariantCulture) > DateTime.Now)
                {
                    return Refuse(CodeApiApplicationError, "the squad is not back");
                }
                var spotId = (string)squad["spot_id"];
                var spot = MasterRows("expedition_spot").First(s => (string)s["spot_id"] == spotId);
                var roll = _pastimeRandom.Next(10) + (string.IsNullOrEmpty((string)squad["meal_id"]) ? 0 : 3);
                var great = roll >= 5;
                var super = roll >= 8;
                var items = new JArray();
                foreach (var reward in MasterRows("expedition_spot_reward").Where(r => (string)r["spot_id"] == spotId))
                {
                    var type = (string)reward["reward_type"];
                    if ((type == "Super" && !super) || (type == "Great" && !great) || (type == "BonusRepair" && (string)squad["bonus"] != "1"))
                    {
                        continue;
                    }
                    items.Add(new JObject { ["item_type"] = reward["item_type"], ["item_id"] = Long(reward, "item_id"), ["quantity"] = Int(reward, "quantity"), ["is_bonus"] = type == "BonusRepair" });
                    GiveItem((string)reward["item_type"], (string)reward["item_id"], Int(reward, "quantity"));
                }
                var status = ExpeditionStatus();
                var before = Long(status, "point");
                status["point"] = Text(before + Long(spot, "point"));
                foreach (var reward in MasterRows("expedition_point_reward").Where(r => Long(r, "required_point") > before && Long(r, "required_point") <= Long(status, "point")))
                {
                    Give((string)reward["item_type"], Long(reward, "sub_id"), Long(reward, "quantity"));
                }
                var record = ExpeditionSpotRecord(spotId);
                record["great_count"] = Text(Int(record, "great_count") + (great ? 1 : 0));
                record["super_count"] = Text(Int(record, "super_count") + (super ? 1 : 0));
                ReleaseSquad(squad);
                return WithPlayer(Answer(new JObject
                {
                    ["success_type"] = super ? "SuperSuccess" : great ? "GreatSuccess" : "Success",
                    ["items"] = items,
                    ["meal_id"] = string.IsNullOrEmpty((string)squad["meal_id"]) ? null : (JToken)Long(squad, "meal_id"),
                    ["meal_quantity"] = string.IsNullOrEmpty((string)squad["meal_id"]) ? null : (JToken)Int(squad, "meal_quantity"),
                }), ExpeditionSections.Concat(new[] { "items" }));
            });
        }

        static readonly string[] ShootingSections = { "shooting_units", "shooting_stage_scores", "shooting_group_scores" };
        static readonly string[] RecipeSections = { "recipes", "recipe_progress" };

        JObject RecipeRow(JObject request)
        {
            return RecipeRow(request.Value<string>("recipe_id"));
        }

        JObject RecipeRow(string recipeId)
        {
            return MasterRows("recipe").FirstOrDefault(r => (string)r["recipe_id"] == recipeId);
        }

        JObject RecipeProgress(JObject request)
        {
            return Section("recipe_progress").Children<JObject>().FirstOrDefault(p => (string)p["recipe_id"] == request.Value<string>("recipe_id"));
        }

        /// <summary>A recipe's materials ("ItemType:id:count[:plus];...") times quantity.</summary>
        static string Materials(string materials, int quantity)
        {
            return string.Join(";", materials.Split(';').Where(m => m.Length > 0).Select(m => m.Split(':'))
                .Select(p => p[0] + ":" + p[1] + ":" + Text(long.Parse(p[2], CultureInfo.InvariantCulture) * quantity)));
        }

        JObject HqPlace(JObject request)
        {
            return Section("head_quarter_places").Children<JObject>().FirstOrDefault(p => (string)p["place_id"] == request.Value<string>("place_id"));
        }

        bool IsTempleFacility(string facilityId)
        {
            return MasterRows("hq_facility").Any(f => (string)f["facility_id"] == facilityId && (string)f["facility_type"] == "Temple");
        }

        /// <summary>Takes "ItemType:id:count;..." from the player (MONEY is gold); false, taking nothing, when short.</summary>
        bool TakeMaterials(string materials)
        {
            var parts = (materials ?? string.Empty).Split(';').Where(m => m.Length > 0).Select(m => m.Split(':')).ToList();
            var items = Section("items").Children<JObject>().ToList();
            foreach (var part in parts)
            {
                var have = part[0] == "MONEY" ? Long(Player, "gold") : items.Where(i => (string)i["item_id"] == part[1]).Sum(i => Long(i, "count"));
                if (have < long.Parse(part[2], CultureInfo.InvariantCulture))
                {
                    return false;
                }
            }
            foreach (var part in parts)
            {
                GiveItem(part[0], part[1], -long.Parse(part[2], CultureInfo.InvariantCulture));
            }
            return true;
        }

        void GiveItems(string items)
        {
            foreach (var part in (items ?? string.Empty).Split(';').Where(m => m.Length > 0).Select(m => m.Split(':')))
            {
                GiveItem(part[0], part[1], long.Parse(part[2], CultureInfo.InvariantCulture));
            }
        }

        void GiveItem(string itemType, string itemId, long count)
        {
            if (itemType == "MONEY")
            {
                Player["gold"] = Long(Player, "gold") + count;
                return;
            }
            var held = Section("items").Children<JObject>().FirstOrDefault(i => (string)i["item_id"] == itemId);
            if (held == null)
            {
                Section("items").Add(new JObject { ["item_id"] = itemId, ["count"] = Text(count) });
            }
            else
            {
                held["count"] = Text(Long(held, "count") + count);
            }
        }

        static readonly string[] ExpeditionSections = { "expedition_status", "expedition_squads", "expedition_units", "expedition_spots" };
        JObject ExpeditionStatus()
        {
            var section = Section("expedition_status");
            if (section.Count == 0)
            {
                section.Add(new JObject { ["squad_num"] = "1", ["point"] = "0", ["daily_bonus_unit_ids"] = string.Empty, ["day"] = string.Empty });
            }
            return (JObject)section[0];
        }

        JObject ExpeditionSquad(JObject request)
        {
            return Section("expedition_squads").Children<JObject>().FirstOrDefault(s => (string)s["squad_number"] == request.Value<string>("squad_number"));
        }

        /// <summary>The player's record of a spot; its challenges restart when the spot's reset period has turned.</summary>
        JObject ExpeditionSpotRecord(string spotId)
        {
            var record = Section("expedition_spots").Children<JObject>().FirstOrDefault(s => (string)s["spot_id"] == spotId);
            if (record == null)
            {
                record = new JObject { ["spot_id"] = spotId, ["challenge_count"] = "0", ["great_count"] = "0", ["super_count"] = "0" };
                Section("expedition_spots").Add(record);
            }
            var spot = MasterRows("expedition_spot").First(s => (string)s["spot_id"] == spotId);
            var period = ExpeditionPeriod((string)spot["reset_type"], DateTime.Now);
            if ((string)record["period"] != period)
            {
                record["period"] = period;
                record["challenge_count"] = "0";
            }
            return record;
        }

        /// <summary>The reset period the time falls in; periods turn at 05:00 (empty: never reset).</summary>
        static string ExpeditionPeriod(string resetType, DateTime time)
        {
            var shifted = time.AddHours(-5);
            switch (resetType)
            {
                case "Day":
                    return shifted.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case "Week":
                    return shifted.AddDays(-((7 + (shifted.DayOfWeek - DayOfWeek.Monday)) % 7)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case "Month":
                    return shifted.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

        /// <summary>The squad comes home: its units are no longer out.</summary>
        void ReleaseSquad(JObject squad)
        {
            foreach (var unit in Section("expedition_units").Children<JObject>().Where(u => (string)u["progress_id"] == (string)squad["progress_id"]))
            {
                unit["progress_id"] = string.Empty;
            }
            squad.Remove();
        }

        JObject FishingStatus()
        {
            var section = Section("fishing_status");
            if (section.Count == 0)
            {
                var first = MasterRows("fishing_zone").First();
                section.Add(new JObject { ["fishing_zone_id"] = first["fishing_zone_id"], ["fishing_bait_id"] = "0", ["exp"] = "0" });
            }
            return (JObject)section[0];
        }

        static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

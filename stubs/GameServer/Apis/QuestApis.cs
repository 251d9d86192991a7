// The game server stand-in's handling of quests, dungeons, battle maps and battles (see
// GameServer.cs for the protocol). Masters read: quest, quest_stage, quest_open_item,
// battle_map_node, enemy_squad, enemy, unit, item, player_level. The player's data: the core
// fields (stamina, exp, level, gold) and the sections "stages" (stage_id, clear_count), "items",
// "units", "parties", "friends" and "dungeon" (the dungeon floor the player is on).
//
// The quest under way and its fight are kept in memory only. A fight is answered plainly: each
// command hits one enemy (the one aimed at while it stands, else the first standing) for the
// user's attack less half the target's defense (at least 1, twice that for a burst), then each
// standing enemy hits the first standing ally the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        /// <summary>The quest under way: its stage and kind, the squads (with their units' HP), the gold of the fights won.</summary>
        JObject _quest;
        /// <summary>The fight under way: the squad, the spot, the enemies (with their HP).</summary>
        JObject _battle;

        partial void RegisterQuestApis()
        {
            SetApi("quest/start", StartQuest);
            SetApi("quest/end", _ =>
            {
                _quest = null;
                _battle = null;
                return Answer(new JObject());
            });
            SetApi("quest/clear", request => ClearQuest(request, true));
            SetApi("dungeon/escape", request => ClearQuest(request, false));
            SetApi("dungeon/pull_back", _ =>
            {
                _quest = null;
                _battle = null;
                PlayerData["dungeon"] = new JArray();
                return WithPlayer(Answer(new JObject()), new[] { "dungeon" });
            });
            SetApi("battle/ready", ReadyBattle);
            SetApi("battle/turn", request => PlayTurn(request, true));
            SetApi("battle/guardian", request => PlayTurn(request, false));
        }

        IEnumerable<JObject> QuestRows(string master)
        {
            string csv;
            return Masters.TryGetValue(master, out csv) ? ReadSection(csv).Children<JObject>() : Enumerable.Empty<JObject>();
        }

        static long QuestLong(JToken item, string field)
        {
            long value;
            return long.TryParse(item?.Value<string>(field), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        static JObject QuestAnswer(JObject data, string state)
        {
            data["state"] = state;
            return data;
        }

        JArray QuestSection(string name)
        {
            JArray section;
            if (!PlayerData.TryGetValue(name, out section))
            {
                PlayerData[name] = section = new JArray();
            }
            return section;
        }

        int HeldItems(long itemId) =>
            (int)QuestLong(QuestSection("items").Children<JObject>().FirstOrDefault(i => QuestLong(i, "item_id") == itemId), "count");

        void AddItems(long itemId, int count)
        {
            var record = QuestSection("items").Children<JObject>().FirstOrDefault(i => QuestLong(i, "item_id") == itemId);
            if (record == null)
            {
                QuestSection("items").Add(new JObject { ["item_id"] = itemId.ToString(CultureInfo.InvariantCulture), ["count"] = count.ToString(CultureInfo.InvariantCulture) });
                return;
            }
            record["count"] = (QuestLong(record, "count") + count).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// quest/start: stage_id, party_number, guest_key, meal_item_id, quest_open_item_id.
        /// Takes the stage's stamina, the items a start takes, and one of the meal; sets out the
        /// party's squad (and the guest's) on the stage's map.
        /// </summary>
        JObject StartQuest(JObject request)
        {
            var stage = QuestRows("quest_stage").FirstOrDefault(s => QuestLong(s, "stage_id") == QuestLong(request, "stage_id"));
            var quest = stage == null ? null : QuestRows("quest").FirstOrDefault(q => QuestLong(q, "quest_id") == QuestLong(stage, "quest_id"));
            if (stage == null || quest == null)
            {
                return Answer(QuestAnswer(new JObject(), "NotChallengeable"));
            }
            var stamina = (int)QuestLong(stage, "stamina");
            if (QuestLong(Player, "stamina") < stamina)
            {
                return Answer(QuestAnswer(new JObject(), "NeedRecoverStamina"));
            }

            // The items this start takes: a dungeon section's key on entering the section (its
            // first floor; without one, only the player on that floor already starts it again), an
            // event's key, a day-of-week quest's key outside its days.
            var takes = new List<Tuple<long, int>>();
            var questType = quest.Value<string>("quest_type");
            if (questType == "Dungeon" && QuestLong(stage, "floor_number") == 1)
            {
                var sectionId = QuestLong(stage, "quest_id") * 100 + QuestLong(stage, "section_number");
                var key = QuestRows("quest_open_item").FirstOrDefault(k => QuestLong(k, "quest_open_item_id") == QuestLong(request, "quest_open_item_id") && QuestLong(k, "open_target_id") == sectionId);
                if (key != null) takes.Add(Tuple.Create(QuestLong(key, "item_id"), (int)QuestLong(key, "need_quantity")));
                else if (!QuestSection("dungeon").Any(d => d.Value<string>("stage_id") == stage.Value<string>("stage_id"))) return Answer(QuestAnswer(new JObject(), "NotChallengeable"));
            }
            var openDays = (quest.Value<string>("open_days") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var closedToday = openDays.Length > 0 && !openDays.Contains(DateTime.Now.DayOfWeek.ToString());
            if (QuestLong(quest, "open_item_id") != 0 && (questType == "Event" || closedToday))
            {
                takes.Add(Tuple.Create(QuestLong(quest, "open_item_id"), (int)QuestLong(quest, "open_item_count")));
            }
            else if (closedToday)
            {
                return Answer(QuestAnswer(new JObject(), "NotChallengeable"));
            }
            if (takes.Any(t => HeldItems(t.Item1) < t.Item2))
            {
                return Answer(QuestAnswer(new JObject(), "NotChallengeable"));
            }
            foreach (var take in takes)
            {
                AddItems(take.Item1, -take.Item2);
            }
            var meal = QuestLong(request, "meal_item_id");
            if (meal != 0 && HeldItems(meal) > 0)
            {
                AddItems(meal, -1);
            }
            Player["stamina"] = QuestLong(Player, "stamina") - stamina;

            var partyNumber = QuestLong(request, "party_number");
            var squads = PartySquads(partyNumber);
            // The party's support units (section "support_units": party_number, player_unit_id).
            var supportUnits = new JArray(QuestSection("support_units").Children<JObject>().Where(s => QuestLong(s, "party_number") == partyNumber)
                .Select(s => QuestSection("units").Children<JObject>().FirstOrDefault(u => u.Value<string>("player_unit_id") == s.Value<string>("player_unit_id")))
                .Where(u => u != null).Select(u => BattleUnit(QuestLong(u, "unit_id"), QuestLong(u, "level"), QuestLong(u, "player_unit_id"))));
            var guestKey = request.Value<string>("guest_key") ?? string.Empty;
            var friend = QuestSection("friends").Children<JObject>().FirstOrDefault(f => "friend:" + f.Value<string>("friend_player_id") == guestKey);
            if (friend != null && QuestLong(friend, "leader_unit_id") != 0)
            {
                squads.Add(new JObject
                {
                    ["key"] = guestKey,
                    ["party_number"] = partyNumber,
                    ["squad_number"] = squads.Count == 0 ? 1 : squads.Max(q => q.Value<int>("squad_number")) + 1,
                    ["is_guest"] = true,
                    ["battle_formation_id"] = friend["battle_formation_id"],
                    ["units"] = new JArray(BattleUnit(QuestLong(friend, "leader_unit_id"), QuestLong(friend, "level"), 0)),
                });
            }

            var sections = new List<string> { "items" };
            if (questType == "Dungeon")
            {
                PlayerData["dungeon"] = new JArray(new JObject
                {
                    ["dungeon_quest_id"] = quest.Value<string>("quest_id"),
                    ["stage_id"] = stage.Value<string>("stage_id"),
                    ["meal_item_id"] = meal != 0 ? meal.ToString(CultureInfo.InvariantCulture) : string.Empty,
                });
                sections.Add("dungeon");
            }
            _quest = new JObject { ["stage"] = stage, ["quest_type"] = questType, ["squads"] = squads, ["battle_gold"] = 0 };
            _battle = null;
            return WithPlayer(Answer(QuestAnswer(new JObject { ["squads"] = squads.DeepClone(), ["support_units"] = supportUnits }, "Success")), sections);
        }

        /// <summary>
        /// The party's squads set out to fight, each in its formation: those of the "squads" section
        /// (player_unit_ids "1;2;;"), else the party's own unit_ids as one squad in the first formation.
        /// </summary>
        JArray PartySquads(long partyNumber)
        {
            var squads = new JArray();
            var partySquads = QuestSection("squads").Children<JObject>().Where(q => QuestLong(q, "party_number") == partyNumber)
                .Select(q => Tuple.Create((int)QuestLong(q, "squad_number"), q.Value<string>("player_unit_ids"), QuestLong(q, "battle_formation_id"))).ToList();
            if (partySquads.Count == 0)
            {
                partySquads = QuestSection("parties").Children<JObject>().Where(p => QuestLong(p, "party_number") == partyNumber)
                    .Select(p => Tuple.Create(1, p.Value<string>("unit_ids"), 1L)).ToList();
            }
            foreach (var squad in partySquads)
            {
                var units = new JArray();
                foreach (var id in (squad.Item2 ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var owned = QuestSection("units").Children<JObject>().FirstOrDefault(u => u.Value<string>("player_unit_id") == id);
                    if (owned != null) units.Add(BattleUnit(QuestLong(owned, "unit_id"), QuestLong(owned, "level"), QuestLong(owned, "player_unit_id")));
                }
                if (units.Count == 0) continue;
                squads.Add(new JObject { ["key"] = "party" + partyNumber + ":" + squad.Item1, ["party_number"] = partyNumber, ["squad_number"] = squad.Item1, ["is_guest"] = false, ["battle_formation_id"] = squad.Item3, ["units"] = units });
            }
            return squads;
        }

        /// <summary>A unit of a fight from the unit master: its stats grow by a tenth of the base for each level above the first.</summary>
        JObject BattleUnit(long unitId, long level, long playerUnitId)
        {
            var unit = QuestRows("unit").FirstOrDefault(u => QuestLong(u, "unit_id") == unitId) ?? new JObject();
            Func<string, long> stat = field => QuestLong(unit, field) + QuestLong(unit, field) * (Math.Max(level, 1) - 1) / 10;
            return new JObject
            {
                ["unit_id"] = unitId,
                ["player_unit_id"] = playerUnitId,
                ["level"] = level,
                ["name"] = unit.Value<string>("name"),
                ["attribute"] = unit.Value<string>("attribute"),
                ["hit_point"] = stat("hp"),
                ["max_hit_point"] = stat("hp"),
                ["attack"] = stat("attack"),
                ["defense"] = stat("defense"),
                ["activity"] = QuestLong(unit, "speed"),
            };
        }

        JObject FindQuestSpot(string spotKey)
        {
            var mapId = QuestLong(_quest?["stage"], "battle_map_id");
            return QuestRows("battle_map_node").FirstOrDefault(n => QuestLong(n, "battle_map_id") == mapId && n.Value<string>("spot_key") == spotKey);
        }

        /// <summary>battle/ready: squad_key, spot_key. Sets out the enemy squad of the spot against the squad.</summary>
        JObject ReadyBattle(JObject request)
        {
            var spot = _quest == null ? null : FindQuestSpot(request.Value<string>("spot_key"));
            var enemySquad = spot == null ? null : QuestRows("enemy_squad").FirstOrDefault(s => QuestLong(s, "enemy_squad_id") == QuestLong(spot, "enemy_squad_id"));
            var squad = _quest?["squads"]?.Children<JObject>().FirstOrDefault(s => s.Value<string>("key") == request.Value<string>("squad_key"));
            if (enemySquad == null || squad == null)
            {
                return Refuse(CodeApiApplicationError, "no fight at " + request.Value<string>("spot_key"));
            }
            var enemies = new JArray();
            foreach (var id in (enemySquad.Value<string>("enemy_ids") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var enemy = QuestRows("enemy").FirstOrDefault(e => e.Value<string>("enemy_id") == id);
                if (enemy == null) continue;
                enemies.Add(new JObject
                {
                    ["enemy_id"] = QuestLong(enemy, "enemy_id"),
                    ["name"] = enemy.Value<string>("name"),
                    ["unit_type"] = enemy.Value<string>("unit_type"),
                    ["attribute"] = enemy.Value<string>("attribute"),
                    ["hit_point"] = QuestLong(enemy, "hit_point"),
                    ["max_hit_point"] = QuestLong(enemy, "hit_point"),
                    ["attack"] = QuestLong(enemy, "attack"),
                    ["defense"] = QuestLong(enemy, "defense"),
                });
            }
            _battle = new JObject { ["squad"] = squad, ["spot"] = spot, ["enemy_squad"] = enemySquad, ["enemies"] = enemies };
            return Answer(new JObject
            {
                ["battle"] = new JObject
                {
                    ["spot_key"] = spot.Value<string>("spot_key"),
                    ["enemy_type"] = enemySquad.Value<string>("enemy_type"),
                    ["background_resource_id"] = enemySquad.Value<string>("background_resource_id"),
                    ["bgm_resource_id"] = enemySquad.Value<string>("bgm_resource_id"),
                    ["enemies"] = enemies.DeepClone(),
                },
            });
        }

        static JObject Hit(JObject user, JObject target, bool burst, int targetIndex, bool targetIsAlly)
        {
            var damage = Math.Max(1, QuestLong(user, "attack") - QuestLong(target, "defense") / 2) * (burst ? 2 : 1);
            var hp = Math.Max(0, QuestLong(target, "hit_point") - damage);
            target["hit_point"] = hp;
            return new JObject { ["target_index"] = targetIndex, ["is_ally"] = targetIsAlly, ["damage"] = damage, ["hp"] = hp };
        }

        /// <summary>
        /// battle/turn (and battle/guardian, which the enemies do not answer): commands, a JSON
        /// list of {unit_index, medal_id, burst}; target_index, the enemy aimed at.
        /// </summary>
        JObject PlayTurn(JObject request, bool enemiesAnswer)
        {
            if (_battle == null)
            {
                return Refuse(CodeApiApplicationError, "no fight under way");
            }
            var allies = _battle["squad"]["units"].Children<JObject>().ToList();
            var enemies = _battle["enemies"].Children<JObject>().ToList();
            Func<JObject, bool> standing = u => QuestLong(u, "hit_point") > 0;
            var aimed = request["target_index"] != null ? (int)QuestLong(request, "target_index") : -1;

            var playerResults = new JArray();
            foreach (var command in JArray.Parse(request.Value<string>("commands") ?? "[]").Children<JObject>())
            {
                var index = command.Value<int>("unit_index");
                var user = index >= 0 && index < allies.Count ? allies[index] : null;
                if (user == null || !standing(user)) continue;
                var target = aimed >= 0 && aimed < enemies.Count && standing(enemies[aimed]) ? aimed : enemies.FindIndex(e => standing(e));
                if (target < 0) break;
                playerResults.Add(new JObject
                {
                    ["user_index"] = index,
                    ["effects"] = new JArray(Hit(user, enemies[target], command.Value<bool>("burst"), target, false)),
                });
            }
            var enemyResults = new JArray();
            for (var i = 0; enemiesAnswer && i < enemies.Count; i++)
            {
                var target = allies.FindIndex(a => standing(a));
                if (!standing(enemies[i]) || target < 0) continue;
                enemyResults.Add(new JObject { ["user_index"] = i, ["effects"] = new JArray(Hit(enemies[i], allies[target], false, target, true)) });
            }

            var won = enemies.All(e => !standing(e));
            // A raid boss keeps the damage dealt to it for the battles after this one.
            var raid = _battle["player_raid_id"] == null ? null : FindPlayerRaid(_battle);
            if (raid != null)
            {
                raid["dealt_damage"] = (QuestLong(enemies[0], "max_hit_point") - QuestLong(enemies[0], "hit_point")).ToString(CultureInfo.InvariantCulture);
            }
            var answer = new JObject
            {
                ["player_results"] = playerResults,
                ["enemy_results"] = enemyResults,
                ["is_win"] = won,
                ["is_lose"] = allies.All(a => !standing(a)),
            };
            if (won)
            {
                var gold = QuestLong(_battle["enemy_squad"], "gold");
                answer["gold"] = gold;
                answer["boxes"] = QuestLong(_battle["enemy_squad"], "boxes");
                _quest["battle_gold"] = QuestLong(_quest, "battle_gold") + gold;
                _battle = null;
            }
            return Answer(answer);
        }

        /// <summary>
        /// quest/clear (cleared) and dungeon/escape (left early): spots, the spot keys the squads
        /// worked to the end. Gives the gold and items of those spots and of the fights won; a
        /// clear also counts the stage cleared and gives its experience and gold.
        /// </summary>
        JObject ClearQuest(JObject request, bool cleared)
        {
            if (_quest == null)
            {
                return Refuse(CodeApiApplicationError, "no quest under way");
            }
            var stage = (JObject)_quest["stage"];
            var gold = QuestLong(_quest, "battle_gold");
            var items = new JArray();
            foreach (var key in (request.Value<string>("spots") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct())
            {
                var spot = FindQuestSpot(key);
                if (spot == null) continue;
                gold += QuestLong(spot, "gold");
                if (QuestLong(spot, "item_id") != 0)
                {
                    AddItems(QuestLong(spot, "item_id"), 1);
                    items.Add(new JObject { ["item_id"] = QuestLong(spot, "item_id"), ["count"] = 1, ["acquisition_type"] = spot.Value<string>("treasure_type") });
                }
            }
            var exp = cleared ? QuestLong(stage, "exp") : 0;
            if (cleared)
            {
                gold += QuestLong(stage, "gold");
                var record = QuestSection("stages").Children<JObject>().FirstOrDefault(s => s.Value<string>("stage_id") == stage.Value<string>("stage_id"));
                if (record == null)
                {
                    QuestSection("stages").Add(record = new JObject { ["stage_id"] = stage.Value<string>("stage_id"), ["clear_count"] = "0" });
                }
                record["clear_count"] = (QuestLong(record, "clear_count") + 1).ToString(CultureInfo.InvariantCulture);
            }

            var levelBefore = QuestLong(Player, "level");
            var totalExp = QuestLong(Player, "exp") + exp;
            var levels = QuestRows("player_level").Select(l => QuestLong(l, "start_exp")).ToList();
            var level = levels.Count == 0 ? levelBefore : Math.Max(levelBefore, levels.Count(start => start <= totalExp));
            Player["exp"] = totalExp;
            Player["level"] = level;
            Player["gold"] = QuestLong(Player, "gold") + gold;

            // A dungeon is left at the end of a section, and whenever the squads escape.
            var sections = new List<string> { "stages", "items", "dungeon" };
            var sectionStages = QuestRows("quest_stage").Where(s => s.Value<string>("quest_id") == stage.Value<string>("quest_id")
                && s.Value<string>("section_number") == stage.Value<string>("section_number")).OrderBy(s => QuestLong(s, "floor_number")).ToList();
            if (!cleared || _quest.Value<string>("quest_type") != "Dungeon" || sectionStages.Last().Value<string>("stage_id") == stage.Value<string>("stage_id"))
            {
                PlayerData["dungeon"] = new JArray();
            }
            _quest = null;
            _battle = null;
            return WithPlayer(Answer(new JObject
            {
                ["clear"] = new JObject
                {
                    ["exp"] = exp,
                    ["gold"] = gold,
                    ["current_exp"] = totalExp,
                    ["level_before"] = levelBefore,
                    ["level"] = level,
                    ["stamina_max"] = QuestLong(Player, "stamina_max"),
                    ["item_receive_state"] = "Receiving",
                    ["items"] = items,
                    ["level_exps"] = new JArray(levels),
                },
            }), sections);
        }
    }
}

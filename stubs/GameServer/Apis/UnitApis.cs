// Stand-in for the game's server: the requests on units, guardians and accessories.
//
//   unit/favorite               unit_id, variation_number, home_unit_id -> the player's favorite
//   unit/lock                   player_unit_id, is_lock (0/1)
//   unit/sd_display             player_unit_id, is_unevolution_sd_display (0/1)
//   unit/gift, unit/gift_tutorial  unit_id, item_id, quantity -> friendship (the item master's
//                               value for a gift_type, twice that for the unit's favorite gift
//                               type) up to its limit; data:
//                               item_usage_state, use_item_quantity; the tutorial's gift also
//                               completes its step
//   unit/support/save           party_number, player_unit_ids "a;b"
//   unit/sell                   player_unit_ids -> gold by unit_material sell_price; data: sold_count
//   unit/enhance/great_success_percent  data: percent (game_config enhance_great_success_percent,
//                               times the great_success_scale of a UnitEnhance campaign open now)
//   unit/enhance                player_unit_id, material_player_unit_ids "a;b", material_items
//                               "item:count;..." -> experience, level, burst medal level; data:
//                               is_great_success, item_usage_state
//   unit/limit_break            player_unit_id -> the next unit_uncap stage; data: item_usage_state
//   unit/status_raising         player_unit_id, item_ids "a;a;b"; data: item_usage_state
//   guardian/set                party_number, squad_number, player_guardian_id (empty for none);
//                               the guardian leaves the party's other squads
//   guardian/enhance            player_guardian_id, material_ids
//   accessory/equip             player_unit_id, before_id, after_id, equipped_unit_id (each may be empty)
//   accessory/enhance           player_accessory_id, material_ids
// A request the rules refuse is answered with code 6 (ApiApplicationError) and nothing changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class LocalGameServer
    {
        const int FriendshipPointLimit = 10000;
        const int OpenedFriendshipPointLimit = 15000;
        const int EvolutionUncapCount = 4;
        const int MaxBurstMedalLevel = 5;

        // The numbers of the attribute names that the client compares (its BattleAttribute and
        // EnhanceItemAttribute enums).
        static readonly Dictionary<string, int> UnitAttributeNumbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["None"] = 0, ["Fire"] = 1, ["Water"] = 2, ["Wind"] = 3, ["Earth"] = 4, ["Light"] = 5, ["Dark"] = 6,
        };
        static readonly Dictionary<string, int> ItemAttributeNumbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["None"] = 0, ["Fire"] = 1, ["Ice"] = 2, ["Soil"] = 3, ["Wind"] = 4, ["Light"] = 5, ["Dark"] = 6,
        };

        partial void RegisterUnitApis()
        {
            SetApi("unit/favorite", request =>
            {
                Player["favorite_unit_id"] = long.Parse(Text(request, "unit_id"), CultureInfo.InvariantCulture);
                Player["favorite_variation_number"] = int.Parse(Text(request, "variation_number"), CultureInfo.InvariantCulture);
                Player["home_unit_id"] = long.Parse(Text(request, "home_unit_id"), CultureInfo.InvariantCulture);
                return WithPlayer(Answer(new JObject()), new string[0]);
            });
            SetApi("unit/lock", request => SetUnitFlag(request, "is_lock"));
            SetApi("unit/sd_display", request => SetUnitFlag(request, "is_unevolution_sd_display"));
            SetApi("unit/gift", GiftItem);
            SetApi("unit/gift_tutorial", request =>
            {
                var answer = GiftItem(request);
                if ((int)answer["code"] == CodeOk)
                {
                    CompleteTutorialStep(TutorialGiftStep);
                    answer["player"] = Player.DeepClone();
                }
                return answer;
            });
            SetApi("unit/support/save", request =>
            {
                var partyNumber = Text(request, "party_number");
                var section = Section("support_units");
                foreach (var row in section.Children<JObject>().Where(r => Text(r, "party_number") == partyNumber).ToList())
                {
                    row.Remove();
                }
                foreach (var id in Ids(request, "player_unit_ids"))
                {
                    if (FindRow("units", "player_unit_id", id) == null)
                    {
                        return Refuse(CodeApiApplicationError, "no unit " + id);
                    }
                    section.Add(new JObject { ["party_number"] = partyNumber, ["player_unit_id"] = id.ToString(CultureInfo.InvariantCulture) });
                }
                return WithPlayer(Answer(new JObject()), new[] { "support_units" });
            });
            SetApi("unit/sell", SellUnits);
            SetApi("unit/enhance/great_success_percent", _ => Answer(new JObject { ["percent"] = GreatSuccessPercent() }));
            SetApi("unit/enhance", EnhanceUnit);
            SetApi("unit/limit_break", LimitBreak);
            SetApi("unit/status_raising", RaiseStatus);
            SetApi("guardian/set", request =>
            {
                var squad = Section("squads").Children<JObject>().FirstOrDefault(r => Text(r, "party_number") == Text(request, "party_number") && Text(r, "squad_number") == Text(request, "squad_number"));
                if (squad == null)
                {
                    return Refuse(CodeApiApplicationError, "no squad " + Text(request, "party_number") + "-" + Text(request, "squad_number"));
                }
                var guardianId = Text(request, "player_guardian_id");
                if (guardianId.Length > 0 && FindRow("guardians", "player_guardian_id", long.Parse(guardianId, CultureInfo.InvariantCulture)) == null)
                {
                    return Refuse(CodeApiApplicationError, "no guardian " + guardianId);
                }
                foreach (var other in Section("squads").Children<JObject>().Where(r => Text(r, "party_number") == Text(request, "party_number") && Text(r, "player_guardian_id") == guardianId))
                {
                    other["player_guardian_id"] = string.Empty;
                }
                squad["player_guardian_id"] = guardianId;
                return WithPlayer(Answer(new JObject()), new[] { "squads" });
            });
            SetApi("guardian/enhance", request => EnhanceByCopies(request, "guardians", "player_guardian_id", "guardian_id", "guardian"));
            SetApi("accessory/equip", EquipAccessory);
            SetApi("accessory/enhance", request => EnhanceByCopies(request, "accessories", "player_accessory_id", "accessory_id", "accessory"));
        }

        JObject SetUnitFlag(JObject request, string field)
        {
            var unit = FindRow("units", "player_unit_id", long.Parse(Text(request, "player_unit_id"), CultureInfo.InvariantCulture));
            if (unit == null)
            {
                return Refuse(CodeApiApplicationError, "no unit " + Text(request, "player_unit_id"));
            }
            unit[field] = Text(request, field) == "1" ? "1" : "0";
            return WithPlayer(Answer(new JObject()), new[] { "units" });
        }

        JObject GiftItem(JObject request)
        {
            var unitId = long.Parse(Text(request, "unit_id"), CultureInfo.InvariantCulture);
            var itemId = long.Parse(Text(request, "item_id"), CultureInfo.InvariantCulture);
            var quantity = int.Parse(Text(request, "quantity"), CultureInfo.InvariantCulture);
            var gift = MasterRows("item").FirstOrDefault(r => Long(r, "item_id") == itemId && Text(r, "gift_type").Length > 0);
            var unit = MasterRows("unit").FirstOrDefault(r => Long(r, "unit_id") == unitId);
            if (gift == null || unit == null || quantity <= 0 || ItemCount(itemId) < quantity)
            {
                return Refuse(CodeApiApplicationError, "cannot give item " + itemId + " to unit " + unitId);
            }
            var point = Int(gift, "value");
            if (string.Equals(Text(gift, "gift_type"), Text(unit, "favorite_gift_item_type"), StringComparison.OrdinalIgnoreCase))
            {
                point *= 2;
            }
            var friendship = FindRow("friendships", "unit_id", unitId);
            if (friendship == null)
            {
                friendship = new JObject { ["unit_id"] = unitId.ToString(CultureInfo.InvariantCulture), ["point"] = "0" };
                Section("friendships").Add(friendship);
            }
            var current = Int(friendship, "point");
            var limit = IsEvolvedAndAtLevelCap(unitId) ? OpenedFriendshipPointLimit : FriendshipPointLimit;
            var used = 0;
            while (used < quantity && current < limit)
            {
                current = Math.Min(limit, current + point);
                used++;
            }
            friendship["point"] = current.ToString(CultureInfo.InvariantCulture);
            TakeItem(itemId, used);
            return WithPlayer(Answer(new JObject { ["item_usage_state"] = "Correct", ["use_item_quantity"] = used }), new[] { "friendships", "items" });
        }

        JObject SellUnits(JObject request)
        {
            var ids = Ids(request, "player_unit_ids");
            var units = ids.Select(id => FindRow("units", "player_unit_id", id)).ToList();
            if (units.Any(u => u == null || !IsDisposable(u)))
            {
                return Refuse(CodeApiApplicationError, "a unit cannot be sold");
            }
            long price = 0;
            foreach (var unit in units)
            {
                var master = MasterRows("unit").First(r => Long(r, "unit_id") == Long(unit, "unit_id"));
                price += Long(MasterRows("unit_material").First(r => Text(r, "rarity") == Text(master, "rarity")), "sell_price");
                unit.Remove();
            }
            Player["gold"] = Player.Value<long>("gold") + price;
            return WithPlayer(Answer(new JObject { ["sold_count"] = units.Count }), new[] { "units" });
        }

        JObject EnhanceUnit(JObject request)
        {
            var unit = FindRow("units", "player_unit_id", long.Parse(Text(request, "player_unit_id"), CultureInfo.InvariantCulture));
            if (unit == null)
            {
                return Refuse(CodeApiApplicationError, "no unit " + Text(request, "player_unit_id"));
            }
            var master = MasterRows("unit").First(r => Long(r, "unit_id") == Long(unit, "unit_id"));
            var materials = Ids(request, "material_player_unit_ids").Select(id => FindRow("units", "player_unit_id", id)).ToList();
            var items = Ids(request, "material_items", ':');
            if (materials.Any(m => m == null || m == unit || !IsDisposable(m))
                || items.Any(i => ItemCount(i.Key) < i.Value || MasterRows("enhance_item").All(r => Long(r, "item_id") != i.Key)))
            {
                return Refuse(CodeApiApplicationError, "a material cannot be used");
            }

            long exp = 0;
            long money = 0;
            var burst = Int(unit, "burst_medal_level");
            foreach (var material in materials)
            {
                var materialMaster = MasterRows("unit").First(r => Long(r, "unit_id") == Long(material, "unit_id"));
                var row = MasterRows("unit_material").First(r => Text(r, "rarity") == Text(materialMaster, "rarity"));
                exp += Long(row, "exp");
                money += Long(row, "money");
                if (Long(material, "unit_id") == Long(unit, "unit_id"))
                {
                    burst += Int(material, "burst_medal_level");
                }
            }
            foreach (var item in items)
            {
                var row = MasterRows("enhance_item").First(r => Long(r, "item_id") == item.Key);
                var value = Long(row, "exp_value");
                if (ItemAttributeNumbers[Text(row, "attribute")] == UnitAttributeNumbers[Text(master, "attribute")])
                {
                    value = value * 3 / 2;
                }
                exp += value * item.Value;
                money += Long(row, "money") * item.Value;
            }
            if (Player.Value<long>("gold") < money)
            {
                return Refuse(CodeApiApplicationError, "not enough gold");
            }

            var isGreatSuccess = new Random().Next(100) < GreatSuccessPercent();
            if (isGreatSuccess)
            {
                exp = exp * 3 / 2;
            }
            var maxLevel = MaxLevel(Text(master, "rarity"), Int(unit, "uncap_count"));
            var table = Int(master, "exp_table_type");
            var newExp = Math.Min(Long(unit, "exp") + exp, LevelExp(table, maxLevel));
            unit["exp"] = newExp.ToString(CultureInfo.InvariantCulture);
            unit["level"] = Math.Min(maxLevel, MasterRows("unit_exp").Where(r => Int(r, "exp_table_type") == table && Long(r, "exp") <= newExp).Max(r => Int(r, "level"))).ToString(CultureInfo.InvariantCulture);
            unit["burst_medal_level"] = Math.Min(burst, MaxBurstMedalLevel).ToString(CultureInfo.InvariantCulture);
            foreach (var material in materials)
            {
                material.Remove();
            }
            foreach (var item in items)
            {
                TakeItem(item.Key, item.Value);
            }
            Player["gold"] = Player.Value<long>("gold") - money;
            return WithPlayer(Answer(new JObject { ["is_great_success"] = isGreatSuccess, ["item_usage_state"] = "Correct" }), new[] { "units", "items" });
        }

        JObject LimitBreak(JObject request)
        {
            var unit = FindRow("units", "player_unit_id", long.Parse(Text(request, "player_unit_id"), CultureInfo.InvariantCulture));
            if (unit == null)
            {
                return Refuse(CodeApiApplicationError, "no unit " + Text(request, "player_unit_id"));
            }
            var rarity = Text(MasterRows("unit").First(r => Long(r, "unit_id") == Long(unit, "unit_id")), "rarity");
            var uncap = Int(unit, "uncap_count");
            var next = MasterRows("unit_uncap").FirstOrDefault(r => Text(r, "rarity") == rarity && Int(r, "uncap_count") == uncap + 1);
            if (next == null || Int(unit, "level") < MaxLevel(rarity, uncap))
            {
                return Refuse(CodeApiApplicationError, "the unit cannot break its limit");
            }
            if (Player.Value<long>("gold") < Long(next, "gold") || ItemCount(Long(next, "item_id")) < Int(next, "item_quantity"))
            {
                return Refuse(CodeApiApplicationError, "not enough materials");
            }
            Player["gold"] = Player.Value<long>("gold") - Long(next, "gold");
            TakeItem(Long(next, "item_id"), Int(next, "item_quantity"));
            unit["uncap_count"] = (uncap + 1).ToString(CultureInfo.InvariantCulture);
            return WithPlayer(Answer(new JObject { ["item_usage_state"] = "Correct" }), new[] { "units", "items" });
        }

        JObject RaiseStatus(JObject request)
        {
            var unit = FindRow("units", "player_unit_id", long.Parse(Text(request, "player_unit_id"), CultureInfo.InvariantCulture));
            var itemIds = Ids(request, "item_ids");
            if (unit == null || itemIds.GroupBy(id => id).Any(g => ItemCount(g.Key) < g.Count() || MasterRows("status_raising_item").All(r => Long(r, "item_id") != g.Key)))
            {
                return Refuse(CodeApiApplicationError, "the items cannot be used");
            }
            var rarity = Text(MasterRows("unit").First(r => Long(r, "unit_id") == Long(unit, "unit_id")), "rarity");
            var fields = new Dictionary<string, string> { ["HitPoint"] = "hp_plus", ["Attack"] = "attack_plus", ["Defense"] = "defense_plus", ["Activity"] = "activity_plus" };
            foreach (var id in itemIds)
            {
                var item = MasterRows("status_raising_item").First(r => Long(r, "item_id") == id);
                var field = fields[Text(item, "status_type")];
                var limit = Int(MasterRows("status_raising_limit").First(r => Text(r, "status_type") == Text(item, "status_type") && Text(r, "rarity") == rarity), "limit");
                unit[field] = Math.Min(limit, Int(unit, field) + Int(item, "value")).ToString(CultureInfo.InvariantCulture);
                TakeItem(id, 1);
            }
            return WithPlayer(Answer(new JObject { ["item_usage_state"] = "Correct" }), new[] { "units", "items" });
        }

        /// <summary>
        /// Guardians and accessories grow by copies of their own kind: one plus value and the
        /// copy's own each. A locked, equipped or organized copy is not used up.
        /// </summary>
        JObject EnhanceByCopies(JObject request, string section, string idField, string masterIdField, string masterName)
        {
            var target = FindRow(section, idField, long.Parse(Text(request, idField), CultureInfo.InvariantCulture));
            var materials = Ids(request, "material_ids").Select(id => FindRow(section, idField, id)).ToList();
            if (target == null || materials.Any(m => m == null || m == target || Long(m, masterIdField) != Long(target, masterIdField) || Int(m, "is_lock") == 1 || Int(m, "equipped_unit_id") != 0
                || (section == "guardians" && Section("squads").Children<JObject>().Concat(Section("guest_squads").Children<JObject>()).Any(q => Long(q, "player_guardian_id") == Long(m, idField)))))
            {
                return Refuse(CodeApiApplicationError, "a material cannot be used");
            }
            var master = MasterRows(masterName).First(r => Long(r, masterIdField) == Long(target, masterIdField));
            var plusValue = Int(target, "plus_value") + materials.Sum(m => 1 + Int(m, "plus_value"));
            target["plus_value"] = Math.Min(plusValue, Int(master, "max_plus_value")).ToString(CultureInfo.InvariantCulture);
            foreach (var material in materials)
            {
                material.Remove();
            }
            return WithPlayer(Answer(new JObject()), new[] { section });
        }

        JObject EquipAccessory(JObject request)
        {
            var playerUnitId = Text(request, "player_unit_id");
            if (FindRow("units", "player_unit_id", long.Parse(playerUnitId, CultureInfo.InvariantCulture)) == null)
            {
                return Refuse(CodeApiApplicationError, "no unit " + playerUnitId);
            }
            var before = Text(request, "before_id");
            var after = Text(request, "after_id");
            var beforeRow = before.Length > 0 ? FindRow("accessories", "player_accessory_id", long.Parse(before, CultureInfo.InvariantCulture)) : null;
            var afterRow = after.Length > 0 ? FindRow("accessories", "player_accessory_id", long.Parse(after, CultureInfo.InvariantCulture)) : null;
            if ((before.Length > 0 && (beforeRow == null || Text(beforeRow, "equipped_unit_id") != playerUnitId)) || (after.Length > 0 && afterRow == null))
            {
                return Refuse(CodeApiApplicationError, "the accessories cannot be changed");
            }
            if (beforeRow != null)
            {
                beforeRow["equipped_unit_id"] = "0";
            }
            if (afterRow != null)
            {
                afterRow["equipped_unit_id"] = playerUnitId;
            }
            return WithPlayer(Answer(new JObject()), new[] { "accessories" });
        }

        /// <summary>A unit may be used up unless it is locked, the favorite's only copy, on an expedition, in a squad or a support unit.</summary>
        bool IsDisposable(JObject unit)
        {
            var id = Long(unit, "player_unit_id");
            return Int(unit, "is_lock") == 0
                && !(Long(unit, "unit_id") == Player.Value<long>("favorite_unit_id") && Section("units").Children<JObject>().Count(u => Long(u, "unit_id") == Long(unit, "unit_id")) == 1)
                && !Section("squads").Children<JObject>().Concat(Section("guest_squads").Children<JObject>()).Any(q => Ids(q, "player_unit_ids").Contains(id))
                && !Section("support_units").Children<JObject>().Any(s => Long(s, "player_unit_id") == id)
                && !Section("expedition_units").Children<JObject>().Any(e => Long(e, "player_unit_id") == id);
        }

        bool IsEvolvedAndAtLevelCap(long unitId)
        {
            var rarity = Text(MasterRows("unit").First(r => Long(r, "unit_id") == unitId), "rarity");
            return Section("units").Children<JObject>().Any(u => Long(u, "unit_id") == unitId
                && Int(u, "uncap_count") >= EvolutionUncapCount
                && Int(u, "level") >= MaxLevel(rarity, Int(u, "uncap_count")));
        }

        int MaxLevel(string rarity, int uncapCount)
        {
            return Int(MasterRows("unit_uncap").First(r => Text(r, "rarity") == rarity && Int(r, "uncap_count") == uncapCount), "max_level");
        }

        long LevelExp(int expTableType, int level)
        {
            return Long(MasterRows("unit_exp").First(r => Int(r, "exp_table_type") == expTableType && Int(r, "level") == level), "exp");
        }

        int GreatSuccessPercent()
        {
            var row = MasterRows("game_config").FirstOrDefault(r => Text(r, "key") == "enhance_great_success_percent");
            var scale = OpenNow("campaign").Where(c => Text(c, "campaign_type") == "UnitEnhance").Select(c => double.Parse(Text(c, "great_success_scale"), CultureInfo.InvariantCulture)).DefaultIfEmpty(1).Max();
            return row == null ? 0 : (int)(Int(row, "value") * scale);
        }

        int ItemCount(long itemId)
        {
            return Section("items").Children<JObject>().Where(r => Long(r, "item_id") == itemId).Sum(r => Int(r, "count"));
        }

        void TakeItem(long itemId, int count)
        {
            var row = FindRow("items", "item_id", itemId);
            if (row != null && count > 0)
            {
                row["count"] = (Int(row, "count") - count).ToString(CultureInfo.InvariantCulture);
            }
        }

        JObject FindRow(string section, string field, long id)
        {
            return Section(section).Children<JObject>().FirstOrDefault(r => Long(r, field) == id);
        }

        /// <summary>A master's rows, field name to text.</summary>
        /// <summary>The ids of a field written "a;b"; with a separator, "id:count" pairs.</summary>
        static List<long> Ids(JObject row, string field)
        {
            return Text(row, field).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToList();
        }

        static Dictionary<long, int> Ids(JObject row, string field, char separator)
        {
            return Text(row, field).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(separator))
                .GroupBy(p => long.Parse(p[0], CultureInfo.InvariantCulture))
                .ToDictionary(g => g.Key, g => g.Sum(p => int.Parse(p[1], CultureInfo.InvariantCulture)));
        }
    }
}

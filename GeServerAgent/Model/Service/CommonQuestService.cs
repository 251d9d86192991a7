/*
 * Answers the quest screens from the master tables and the player's friends section, and asks the
 * server to start and clear stages. Spot lookups go from a stage id to its battle map id and then
 * to the map node with the spot key; the enemy, treasure and event lookups and the picked-up
 * totals all start from that node. The stage under way comes from QuestService's shared context.
 * Its map's picked-up events give both the spot list sent on clear and the totals of
 * GetAcquiredTreasures. Those totals also add the gold and box counts that BattleService records
 * per spot for each fight won.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Enemy;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// What every kind of quest shares: its stages, the guests that can join, the spots of its
    /// maps and what they drop, starting and clearing a stage, and what the squads picked up.
    ///
    /// Masters read: "battle_map_node" (battle_map_id, node, spot_key, event_type, enemy_squad_id,
    /// treasure_type, rarity, resource_id...), "enemy_squad" (enemy_squad_id, enemy_type,
    /// enemy_ids), "enemy" (enemy_id, name, unit_type, resource_id, attribute, hit_point, attack,
    /// defense), "stage_drop" (stage_id, drop_type, item_id, rarity, enemy_squad_id). Player
    /// sections: "friends" for guests, "quest" (the quest under way: gold, treasures).
    /// </summary>
    public partial class CommonQuestService
    {
        public static CommonQuestService Instance { get; } = new CommonQuestService();

        /// <summary>The enemies waiting at a spot of a map.</summary>
        public class EnemySpotData
        {
            public string SpotKey { get; set; }
            public long EnemySquadId { get; set; }
            public BattleMapEnemyType EnemyType { get; set; }
            public List<EnemyEntity> Enemies { get; set; } = new List<EnemyEntity>();
            public EnemySquadType EnemySquadType { get; set; }
            /// <summary>The mission that beating the squad counts for, if any.</summary>
            public long? TriggerMissionId { get; set; }
            /// <summary>
            /// The first enemy in enemy_ids order after ids with no enemy row are dropped; null
            /// when the squad has no known enemies.
            /// </summary>
            public EnemyEntity Leader => Enemies.FirstOrDefault();
        }

        /// <summary>A treasure at a spot of a map.</summary>
        public class TreasureSpotData
        {
            public string SpotKey { get; set; }
            public BattleMapTreasureType Treasure { get; set; }
            public Rarity Rarity { get; set; }
        }

        /// <summary>Any other event at a spot of a map.</summary>
        public class EventSpotData
        {
            public string SpotKey { get; set; }
            public BattleMapEventType EventType { get; set; }
            public BattleMapEventSubType EventSubType { get; set; }
            public string IconResourceId { get; set; }
        }

        /// <summary>Where an item can be had.</summary>
        public class WhereGetItemResult
        {
            /// <summary>The stages that drop it, by kind of quest (every kind has a list).</summary>
            public Dictionary<QuestType, List<QuestStageEntity>> GetItemStages { get; } =
                Enum.GetValues(typeof(QuestType)).Cast<QuestType>().Distinct().ToDictionary(t => t, t => new List<QuestStageEntity>());
            public List<DungeonQuestSectionEntity> DungeonSections { get; } = new List<DungeonQuestSectionEntity>();
            public List<ExchangePlace> GetItemExchanges { get; } = new List<ExchangePlace>();
            public List<ExpeditionPlace> GetItemExpedition { get; } = new List<ExpeditionPlace>();
        }

        public class ExchangePlace
        {
            public string Name { get; set; }
        }

        public class ExpeditionPlace
        {
            public long ExpeditionAreaSpotID { get; set; }
            public string ExpeditionAreaSpotName { get; set; }
        }

        public QuestStageEntity GetQuestStage(QuestType questType, long stageId) => QuestData.MakeStage(QuestData.FindStageRow(stageId));

        /// <summary>The friends' squads that can join the stage, led by each friend's leader unit (friends whose leader is known).</summary>
        public IEnumerable<GuestSquadEntity> GetGuestSquads(QuestType questType, long stageId) =>
            PlayerDataService.Instance.GetSection("friends").Where(f => f.Has("leader_unit_id") && (f.GetString("state") == "Friend" || f.GetString("state") == "Approve")).Select(MakeGuestSquad).ToList();

        public Task<QuestStartState> StartQuest(QuestStageEntity stage, Constants.AreaStartType startType, string guestKey, MealEntity meal)
        {
            // A PartyNo of zero or below falls back to party 1. For example, 0 gives 1 and 3 gives
            // 3.
            var partyNumber = QuestService.Instance.Context.PartyNo > 0 ? (int)QuestService.Instance.Context.PartyNo : 1;
            // The guest key is passed only when starting with another user's squad; otherwise an
            // empty string goes through. This overload never starts a retry.
            return QuestService.Instance.StartQuest(stage, partyNumber, startType == Constants.AreaStartType.AnotherUser ? guestKey : string.Empty, meal, false);
        }

        /// <summary>Starts a stage; entering a dungeon section spends the key picked for it.</summary>
        public Task<QuestStartState> StartQuest(QuestStageEntity stage, int partyNumber, string guestKey, MealEntity meal, bool isRetry)
        {
            // Null when no key was picked for the stage's section. The stage then starts with no
            // extra parameters.
            var key = DungeonService.Instance.GetSelectedSectionKey(stage.SectionId);
            // The item id is formatted with the invariant culture, so the server gets plain digits
            // whatever the device's locale.
            return QuestService.Instance.StartQuest(stage, partyNumber, guestKey, meal, isRetry,
                key == null ? null : new Dictionary<string, string> { ["quest_open_item_id"] = key.QuestOpenItemId.ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Returns false whenever no stage is under way, even if the context's dungeon flag is
        /// still set.
        /// </summary>
        public bool IsCurrentQuestOnDungeon() => QuestService.Instance.Context.Stage != null && QuestService.Instance.Context.IsDungeonQuest;

        /// <summary>
        /// Reports the stage cleared ("quest/clear"); the server answers with what the clear gave
        /// and the player's new level and experience.
        /// </summary>
        public async Task<StageClearEntity> ClearStage()
        {
            // The spots go as one semicolon-joined string, for example "s1;s2". The string is
            // empty when nothing was picked up.
            var data = await ApiClient.Post("quest/clear", new Dictionary<string, string> { ["spots"] = PickedUpSpots() });
            // The stage under way now counts this clear.
            var stage = QuestService.Instance.Context.Stage?.CurrentState?.Entity;
            if (stage != null)
            {
                // The clear count is re-read from QuestData after the server answers. IsCleared
                // follows it, so a count of 0 leaves the stage uncleared.
                stage.ClearCount = QuestData.GetClearCount(stage.StageId);
                stage.IsCleared = stage.ClearCount > 0;
            }
            return MakeStageClear(data);
        }

        /// <summary>
        /// What the squads have picked up so far in the stage under way: the gold, treasures and
        /// items of the spots they worked to the end, and the gold and boxes of the fights won.
        /// </summary>
        public BattleMapAcquiredItems GetAcquiredTreasures()
        {
            // Totals start at zero, so with no stage under way the result is empty.
            var items = new BattleMapAcquiredItems();
            var stage = QuestService.Instance.Context.Stage;
            var stageId = stage?.CurrentState?.Entity?.StageId ?? 0;
            // Each picked-up event adds its spot's gold, one treasure and one item. Events whose
            // spot isn't in the map master are skipped.
            foreach (var ev in stage?.CurrentMap?.PickedUpEvents ?? new List<BattleMapEvent>())
            {
                var spot = FindSpot(stageId, ev.SpotKey);
                if (spot == null) continue;
                items.GoldQuantity += spot.GetInt("gold");
                var treasure = QuestData.ParseEnum<BattleMapTreasureType>(spot.GetString("treasure_type"));
                // A treasure is counted only when the spot has a treasure_type, one per spot.
                // AddTreasure merges it with others of the same type and rarity.
                if (spot.Has("treasure_type"))
                {
                    AddTreasure(items, treasure, QuestData.ParseEnum<BattleMapTreasureRarityType>(spot.GetString("rarity")), 1);
                }
                if (spot.Has("item_id"))
                {
                    var item = QuestData.MakeItem(spot.GetLong("item_id"));
                    // A spot's item always counts as a quantity of one.
                    item.Quantity = 1;
                    items.ItemList.Add(new BattleMapAcquiredItems.AcquiredItem { Entity = item, Treasure = treasure });
                }
            }
            // BattleTreasures holds one entry per spot key, written when a fight reports is_win.
            // Winning at the same spot again replaces the entry rather than adding to it.
            foreach (var won in stage?.BattleTreasures.Values ?? Enumerable.Empty<Internal.Context.BattleTreasureCount>())
            {
                items.GoldQuantity += won.GoldCount;
                // Boxes from fights all go in as bronze entries of a single treasure type.
                AddTreasure(items, BattleMapTreasureType.宝箱, BattleMapTreasureRarityType.BRONZE, won.BoxCount);
            }
            return items;
        }

        static void AddTreasure(BattleMapAcquiredItems items, BattleMapTreasureType type, BattleMapTreasureRarityType rarity, int count)
        {
            // Counts of zero or less add nothing, so a fight with no boxes leaves no empty row.
            if (count <= 0) return;
            // Entries are keyed by type and rarity. For example, a bronze box picked up at a spot
            // (1) plus a won fight with 3 bronze boxes of the same type give one entry with a
            // count of 4.
            var entry = items.Treasures.FirstOrDefault(t => t.TreasureType == type && t.Rarity == rarity);
            if (entry == null)
            {
                items.Treasures.Add(new BattleMapAcquiredItems.AcquiredTreasure { TreasureType = type, Rarity = rarity, Count = count });
            }
            else
            {
                entry.Count += count;
            }
        }

        /// <summary>The enemies at a spot of the map of the stage under way.</summary>
        public IEnumerable<EnemyEntity> GetEnemiesByCurrentStage(string spotKey)
        {
            var stage = QuestService.Instance.Context.Stage?.CurrentState?.Entity;
            // Gives an empty list, never null, when no stage is under way or the spot has no
            // enemies.
            return stage == null ? new List<EnemyEntity>() : (GetEnemySpotData(spotKey, stage.QuestType, stage.StageId)?.Enemies ?? new List<EnemyEntity>());
        }

        public EnemySpotData GetEnemySpotData(string spotKey, QuestType questType, long stageId)
        {
            var spot = FindSpot(stageId, spotKey);
            // Spots without enemy_squad_id are not fights, so they get null rather than an empty
            // squad.
            if (spot == null || !spot.Has("enemy_squad_id")) return null;
            var squad = MasterData.GetRows("enemy_squad").FirstOrDefault(s => s.GetLong("enemy_squad_id") == spot.GetLong("enemy_squad_id"));
            if (squad == null) return null;
            return new EnemySpotData
            {
                SpotKey = spotKey,
                EnemySquadId = squad.GetLong("enemy_squad_id"),
                EnemyType = QuestData.ParseEnum<BattleMapEnemyType>(squad.GetString("enemy_type")),
                EnemySquadType = QuestData.ParseEnum<EnemySquadType>(squad.GetString("enemy_squad_type")),
                TriggerMissionId = squad.Has("trigger_mission_id") ? squad.GetLong("trigger_mission_id") : (long?)null,
                Enemies = EnemyIds(squad).Select(MakeEnemy).Where(e => e != null).ToList(),
            };
        }

        public TreasureSpotData GetTreasureSpotData(string spotKey, QuestType questType, long stageId)
        {
            var spot = FindSpot(stageId, spotKey);
            // Spots without treasure_type give null.
            if (spot == null || !spot.Has("treasure_type")) return null;
            return new TreasureSpotData
            {
                SpotKey = spotKey,
                Treasure = QuestData.ParseEnum<BattleMapTreasureType>(spot.GetString("treasure_type")),
                Rarity = QuestData.ParseEnum<Rarity>(spot.GetString("rarity")),
            };
        }

        public EventSpotData GetEventSpotData(string spotKey, QuestType questType, long stageId)
        {
            var spot = FindSpot(stageId, spotKey);
            // Any spot that is found yields data, including fight and treasure spots. Absent
            // columns just go through ParseEnum.
            if (spot == null) return null;
            return new EventSpotData
            {
                SpotKey = spotKey,
                EventType = QuestData.ParseEnum<BattleMapEventType>(spot.GetString("event_type")),
                EventSubType = QuestData.ParseEnum<BattleMapEventSubType>(spot.GetString("event_sub_type")),
                IconResourceId = spot.GetString("resource_id"),
            };
        }

        /// <summary>What the stage can drop.</summary>
        public Task<List<StageDropItemEntity>> GetStageInfo(QuestType questType, long stageId)
        {
            // Builds one entity per stage_drop row of the stage. Rarity stays null when the row
            // has no rarity column.
            var drops = MasterData.GetRows("stage_drop").Where(d => d.GetLong("stage_id") == stageId).Select(d => new StageDropItemEntity
            {
                StageDropItemType = QuestData.ParseEnum<StageDropItemType>(d.GetString("drop_type")),
                Item = QuestData.MakeItem(d.GetLong("item_id")),
                Rarity = d.Has("rarity") ? QuestData.ParseEnum<Rarity>(d.GetString("rarity")) : (Rarity?)null,
                EnemySquadId = d.GetLong("enemy_squad_id"),
            }).ToList();
            // The lookup runs synchronously; Task.FromResult only keeps the awaitable signature.
            return Task.FromResult(drops);
        }

        /// <summary>Where the item drops (stages, dungeon sections), is sold (shop) and is found (expeditions).</summary>
        public Task<WhereGetItemResult> WhereGetItem(ItemType itemType, long itemId)
        {
            var result = new WhereGetItemResult();
            // Distinct keeps a stage that lists the item in several drop rows from appearing
            // twice.
            var stageIds = MasterData.GetRows("stage_drop").Where(d => d.GetLong("item_id") == itemId).Select(d => d.GetLong("stage_id")).Distinct();
            // Stage ids for which no stage can be built are skipped.
            foreach (var stage in stageIds.Select(id => QuestData.MakeStage(QuestData.FindStageRow(id))).Where(s => s != null))
            {
                if (stage.QuestType == QuestType.Dungeon)
                {
                    // Adds one entry per dungeon section, however many of its stages drop the
                    // item. The entry points at the section's first stage as DungeonService lists
                    // them.
                    if (result.DungeonSections.All(s => s.Id != stage.SectionId))
                    {
                        var first = DungeonService.Instance.GetDungeonQuestStages(stage.ParentId).First(s => s.SectionId == stage.SectionId);
                        result.DungeonSections.Add(new DungeonQuestSectionEntity { Id = stage.SectionId, Name = stage.SectionName, firstStage = first });
                    }
                    continue;
                }
                // Non-dungeon stages go under their quest type. The dictionary was filled with
                // every type, so this lookup always finds a list.
                result.GetItemStages[stage.QuestType].Add(stage);
            }
            result.GetItemExchanges.AddRange(MasterData.GetRows("shop_item").Where(s => s.GetLong("item_id") == itemId)
                .Select(s => new ExchangePlace { Name = s.GetString("name") }));
            var spots = MasterData.GetRows("expedition_spot");
            // Reward rows for the item are reduced to distinct spot ids. Each is named from
            // expedition_spot, and the name is null when that spot row is missing.
            result.GetItemExpedition.AddRange(MasterData.GetRows("expedition_spot_reward").Where(r => r.GetLong("item_id") == itemId)
                .Select(r => r.GetLong("spot_id")).Distinct()
                .Select(id => new ExpeditionPlace { ExpeditionAreaSpotID = id, ExpeditionAreaSpotName = spots.FirstOrDefault(s => s.GetLong("spot_id") == id)?.GetString("name") }));
            return Task.FromResult(result);
        }

        /// <summary>The spot keys of the events the squads worked to the end, as "a;b".</summary>
        internal static string PickedUpSpots() =>
            string.Join(";", (QuestService.Instance.Context.Stage?.CurrentMap?.PickedUpEvents ?? new List<BattleMapEvent>()).Select(e => e.SpotKey));

        /// <summary>The spot of the stage's map with the key, as the map master lists it.</summary>
        internal static DataRecord FindSpot(long stageId, string spotKey)
        {
            var mapId = QuestData.FindStageRow(stageId)?.GetLong("battle_map_id");
            // Takes the first node whose battle_map_id and spot_key both match, so a repeated key
            // resolves to the first row in master order.
            return MasterData.GetRows("battle_map_node").FirstOrDefault(n => n.GetLong("battle_map_id") == mapId && n.GetString("spot_key") == spotKey);
        }

        /// <summary>
        /// Ids are separated by ';' and empty pieces are dropped, so "101;102;" gives 101 and 102.
        /// A missing column gives no ids, and a non-numeric piece makes long.Parse throw.
        /// </summary>
        internal static IEnumerable<long> EnemyIds(DataRecord enemySquad) =>
            (enemySquad.GetString("enemy_ids") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse);

        internal static EnemyEntity MakeEnemy(long enemyId)
        {
            var row = MasterData.GetRows("enemy").FirstOrDefault(e => e.GetLong("enemy_id") == enemyId);
            // Null for an unknown enemy id; GetEnemySpotData filters these out.
            if (row == null) return null;
            return new EnemyEntity
            {
                EnemyId = enemyId,
                Name = row.GetString("name"),
                UnitType = QuestData.ParseEnum<UnitType>(row.GetString("unit_type")),
                ResourceId = row.GetString("resource_id"),
                BattleAttribute = QuestData.ParseEnum<BattleAttribute>(row.GetString("attribute")),
            };
        }

        static GuestSquadEntity MakeGuestSquad(DataRecord friend)
        {
            // The guest squad holds only the friend's leader, placed in slot 1 at the friend's
            // level.
            var unitId = friend.GetLong("leader_unit_id");
            var unit = MakeUnit(unitId, friend.GetInt("level"));
            return new GuestSquadEntity
            {
                Key = "friend:" + friend.GetString("friend_player_id"),
                GuestSquadType = GuestSquadType.FriendLeader,
                FriendId = friend.GetLong("friend_player_id"),
                GuestName = friend.GetString("name"),
                GuestLevel = friend.GetInt("level"),
                LeaderUnitId = unitId,
                Units = { new GuestSquadUnitEntity { SlotNumber = 1, UnitId = unitId, UnitEntity = unit } },
            };
        }

        /// <summary>A unit of the unit master at a level, with its master stats.</summary>
        internal static UnitEntity MakeUnit(long unitId, int level)
        {
            // When the unit row is missing, the name is null and the stats are 0. Rarity and
            // attribute then come from ParseEnum of null.
            var row = MasterData.GetRows("unit").FirstOrDefault(u => u.GetLong("unit_id") == unitId);
            return new UnitEntity
            {
                UnitId = unitId,
                UnitName = row?.GetString("name"),
                Rarity = QuestData.ParseEnum<Rarity>(row?.GetString("rarity")),
                BattleAttribute = QuestData.ParseEnum<BattleAttribute>(row?.GetString("attribute")),
                Level = level,
                HitPoint = row?.GetInt("hp") ?? 0,
                Attack = row?.GetInt("attack") ?? 0,
                Defense = row?.GetInt("defense") ?? 0,
                Activity = row?.GetInt("speed") ?? 0,
            };
        }

        /// <summary>A clear's result from the server's answer (data.clear).</summary>
        internal static StageClearEntity MakeStageClear(JToken data)
        {
            // A missing or non-object clear leaves every field at its default: zeros and empty
            // lists.
            var clear = data?["clear"] as JObject ?? new JObject();
            var entity = new StageClearEntity
            {
                AcquisitionExp = clear.Value<int?>("exp") ?? 0,
                AcquisitionGold = clear.Value<long?>("gold") ?? 0,
                CurrentExp = clear.Value<long?>("current_exp") ?? 0,
                CurrentLevel = clear.Value<int?>("level_before") ?? 0,
                NewPlayerLevel = clear.Value<int?>("level") ?? 0,
                CurrentStaminaMax = clear.Value<int?>("stamina_max") ?? 0,
                ItemReceiveState = QuestData.ParseEnum<ItemReceiveState>(clear.Value<string>("item_receive_state")),
            };
            foreach (var item in clear["items"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var picked = QuestData.MakeItem(item.Value<long>("item_id"));
                // The server's count becomes the item's quantity. acquisition_type is parsed as a
                // map treasure type.
                picked.Quantity = item.Value<int>("count");
                entity.DropMaterials.Add(new PickedUpItemEntity { AcquisitionType = QuestData.ParseEnum<BattleMapTreasureType>(item.Value<string>("acquisition_type")), ItemEntity = picked });
            }
            // The experience values are appended in the order the server sends them.
            foreach (var exp in clear["level_exps"]?.Values<long>() ?? Enumerable.Empty<long>())
            {
                entity.PlayerLevelExps.Add(exp);
            }
            return entity;
        }
    }
}

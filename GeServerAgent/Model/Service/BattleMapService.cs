using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Utility;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Battle maps, read from the "battle_map_node" master: one row per point of a map
    /// (battle_map_id, node, x, y, links = the nodes it leads to "2;3", hide, event_type,
    /// spot_key, route_number, enemy_squad_id, treasure_type, rarity, gold, resource_id). A route
    /// is the spots of the rows with its number, in node order; its start is the spot keyed
    /// スタート{number - 1}. The "battle_map" master (battle_map_id, map_chip_resource_id,
    /// background_resource_id, bgm_resource_id) names how a map looks.
    /// </summary>
    public partial class BattleMapService
    {
        public static BattleMapService Instance { get; } = new BattleMapService();

        /// <summary>Whether the dungeon's floors are played one after another without stopping.</summary>
        public bool FloorFullAuto { get; set; }

        static IEnumerable<DataRecord> NodesOf(long battleMapId) =>
            MasterData.GetRows("battle_map_node").Where(n => n.GetLong("battle_map_id") == battleMapId).OrderBy(n => n.GetInt("node"));

        /// <summary>The map's routes and their spots; null for a map the master lacks.</summary>
        public BattleMapEntity FindBattleMap(long battleMapId)
        {
            var nodes = NodesOf(battleMapId).ToList();
            if (nodes.Count == 0) return null;
            return new BattleMapEntity
            {
                BattleMapId = battleMapId,
                Routes = nodes.Where(n => n.GetInt("route_number") > 0).GroupBy(n => n.GetInt("route_number")).OrderBy(g => g.Key)
                    .Select(g => new BattleMapEntity.Route
                    {
                        Number = g.Key,
                        Name = "ルート" + g.Key,
                        Spots = g.Where(n => n.Has("spot_key") && !n.GetString("spot_key").StartsWith("スタート"))
                            .Select(n => new BattleMapEntity.Spot { SpotKey = n.GetString("spot_key"), EventType = QuestData.ParseEnum<BattleMapEventType>(n.GetString("event_type")) }).ToList(),
                    }).ToList(),
            };
        }

        /// <summary>The map's layout: its points, the ways between them and the events on them.</summary>
        public Task<BattleMapData> LoadBattleMapData(long battleMapId) => Task.FromResult(MakeData(battleMapId));

        static BattleMapData MakeData(long battleMapId)
        {
            var nodes = NodesOf(battleMapId).ToList();
            var index = nodes.Select((n, i) => new { Node = n.GetInt("node"), Index = i }).ToDictionary(p => p.Node, p => p.Index);
            var data = new BattleMapData();
            foreach (var node in nodes)
            {
                data.NodeList.Add(new BattleMapData.NodeData { Position = new Int2(node.GetInt("x"), node.GetInt("y")), hide = node.GetBool("hide") });
                foreach (var link in (node.GetString("links") ?? string.Empty).Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    int to;
                    if (index.TryGetValue(int.Parse(link), out to))
                    {
                        data.EdgeList.Add(new BattleMapData.EdgeData { from = index[node.GetInt("node")], to = to });
                    }
                }
                if (node.Has("event_type"))
                {
                    data.EventList.Add(new BattleMapData.EventData(QuestData.ParseEnum<BattleMapEventType>(node.GetString("event_type")))
                    {
                        node = index[node.GetInt("node")],
                        Position = new Int2(node.GetInt("x"), node.GetInt("y")),
                        spotKey = node.GetString("spot_key"),
                        resourceId = node.GetString("resource_id"),
                        iconResourceId = node.GetString("resource_id"),
                    });
                }
            }
            return data;
        }

        /// <summary>The stage's map with the squads the server set out (data.squads of "quest/start").</summary>
        internal BattleMap MakeMap(QuestStageEntity stage, JToken squads)
        {
            var look = MasterData.GetRows("battle_map").FirstOrDefault(m => m.GetLong("battle_map_id") == stage.BattleMapId);
            var map = new BattleMap(FindBattleMap(stage.BattleMapId) ?? new BattleMapEntity { BattleMapId = stage.BattleMapId }, MakeData(stage.BattleMapId), stage, look?.GetString("map_chip_resource_id"))
            {
                MapBackgroundResourceId = look?.GetString("background_resource_id"),
                MapBgmResourceId = look?.GetString("bgm_resource_id"),
            };
            foreach (var squad in squads?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                map.Squads.Add(new BattleMapSquad(map, MakeSquad(squad)));
            }
            return map;
        }

        /// <summary>A squad the server set out, in its formation, with its units in slot order.</summary>
        internal static StageSquadEntity MakeSquad(JObject squad)
        {
            var entity = new StageSquadEntity
            {
                Key = squad.Value<string>("key"),
                PartyNumber = squad.Value<int>("party_number"),
                SquadNumber = squad.Value<int>("squad_number"),
                IsGuest = squad.Value<bool>("is_guest"),
                BattleFormationId = squad.Value<long?>("battle_formation_id") ?? 0,
            };
            entity.BattleFormation = BattleFormationService.Instance.GetBattleFormation(entity.BattleFormationId);
            var slot = 0;
            foreach (var unit in squad["units"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var stageUnit = BattleService.MakeStageUnit(unit, true);
                stageUnit.Index = slot;
                stageUnit.Key = new StageUnitKey { SquadNumber = entity.SquadNumber, SlotNumber = ++slot };
                entity.SquadPlayerUnitIds[slot] = stageUnit.Id;
                entity.Units.Add(stageUnit);
            }
            return entity;
        }
    }
}

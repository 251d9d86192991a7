using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>A battle map being played: its routes (master data) and the graph of its layout.</summary>
    public class BattleMap
    {
        public BattleMap(BattleMapEntity entity, BattleMapData data, QuestStageEntity stage, string mapChipResourceId)
        {
            Entity = entity;
            MapChipResourceId = mapChipResourceId;
            Graph = new BattleMapGraph(this, data, stage, stage != null && stage.IsCleared ? BattleMapGraph.BattleMapState.Cleared : BattleMapGraph.BattleMapState.Current);
        }

        public BattleMapEntity Entity { get; private set; }
        public BattleMapGraph Graph { get; private set; }
        /// <summary>The map chip set the map is drawn with.</summary>
        public string MapChipResourceId { get; private set; }

        /// <summary>The node whose event has the given spot key, or null.</summary>
        public BattleMapGraph.INode FindEventNode(string spotKey)
        {
            return Graph.Nodes.FirstOrDefault(n => (n.Value.Event ?? n.Value.CompletedEvent)?.SpotKey == spotKey);
        }

        /// <summary>The start of a route (numbered from 1): the start event keyed スタート0 belongs to route 1, and so on.</summary>
        public BattleMapGraph.INode GetStartNode(int routeNumber)
        {
            return FindEventNode("スタート" + (routeNumber - 1));
        }
    }
}

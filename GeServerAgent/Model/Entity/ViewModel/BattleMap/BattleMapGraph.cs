using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Utility;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>The points and ways of a battle map built from its layout, with each event on its point.</summary>
    public class BattleMapGraph : Graph<BattleMapNodeValue, BattleMapEdgeValue>
    {
        /// <summary>How far the player has got on the map: under way, or cleared.</summary>
        public enum BattleMapState
        {
            Current,
            Cleared,
        }

        /// <param name="map">The running map, or null where the graph is only shown.</param>
        public BattleMapGraph(BattleMap map, BattleMapData data, QuestStageEntity stage, BattleMapState state)
        {
            Map = map;
            Data = data;
            State = state;

            foreach (var node in data.NodeList)
            {
                AddNode(new BattleMapNodeValue(node.Position, node.hide));
                Width = System.Math.Max(Width, node.Position.x + 1);
                Height = System.Math.Max(Height, node.Position.y + 1);
            }
            foreach (var edge in data.EdgeList)
            {
                AddEdge(edge.from, edge.to, new BattleMapEdgeValue(edge.hide));
                AddEdge(edge.to, edge.from, new BattleMapEdgeValue(edge.hide));
            }
            foreach (var ev in data.EventList)
            {
                Nodes.ElementAt(ev.node).Value.SetEvent(new BattleMapEvent
                {
                    SpotKey = ev.spotKey,
                    EventType = ev.eventType,
                    EventSubType = ev.eventSubType,
                    ResourceId = ev.resourceId,
                    IconResourceId = ev.iconResourceId,
                    BalloonResourceId = ev.balloonResourceId,
                    CompletedResourceId = ev.completedResourceId,
                });
            }
        }

        public BattleMap Map { get; private set; }
        public BattleMapData Data { get; private set; }
        public BattleMapState State { get; private set; }
        /// <summary>The size of the grid the points lie on.</summary>
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>Every event of the map, done or not.</summary>
        public IEnumerable<BattleMapEvent> Events =>
            Nodes.Select(n => n.Value.Event ?? n.Value.CompletedEvent).Where(ev => ev != null);

        /// <summary>The points with an event still to be done.</summary>
        public IEnumerable<INode> EventNodes() => Nodes.Where(n => n.Value.HasEvent);

        public IEnumerable<INode> EventNodes(BattleMapEventType eventType) => Nodes.Where(n => n.Value.IsEvent(eventType));

        /// <summary>The points the mini map shows: all of a cleared map, else those not hidden.</summary>
        public IEnumerable<INode> MiniBattleMapNodes =>
            State == BattleMapState.Cleared ? Nodes : Nodes.Where(n => !n.Value.Hide);

        public IEnumerable<IEdge> MiniBattleMapEdges =>
            State == BattleMapState.Cleared ? Edges : Edges.Where(e => !e.Value.Hide && !e.From.Value.Hide && !e.To.Value.Hide);
    }
}

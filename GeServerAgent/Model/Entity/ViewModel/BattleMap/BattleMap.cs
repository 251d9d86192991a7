using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>
    /// A battle map being played: its routes (master data), the graph of its layout, and the
    /// squads moving on it. Move carries the squads on until one stops at an event or all reach
    /// the goal; ExecuteEvent and EndEvent open and close the event it stopped at.
    /// </summary>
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
        public string MapBackgroundResourceId { get; set; }
        public string MapBgmResourceId { get; set; }

        public List<BattleMapSquad> Squads { get; } = new List<BattleMapSquad>();
        public BattleMapStateType State { get; private set; } = BattleMapStateType.UnitGroupIsRunning01;
        /// <summary>The point whose event stopped the squads, and the squad at it.</summary>
        public BattleMapGraph.INode CurrentEventNode { get; private set; }
        public BattleMapSquad CurrentEventSquad { get; private set; }
        /// <summary>The events the squads have worked to the end (treasures picked up), in order.</summary>
        public List<BattleMapEvent> PickedUpEvents { get; } = new List<BattleMapEvent>();

        /// <summary>Told of each map step (its count), of the first arrival at a point and at a way, and of events coming into and leaving sight.</summary>
        public Action<int> OnUpdateFlag { get; set; }
        public Action<BattleMapNodeValue> OnFirstArriveNode { get; set; }
        public Action<BattleMapGraph.IEdge> OnFirstArriveEdge { get; set; }
        public Action<BattleMapNodeValue> OnAddEvent { get; set; }
        public Action<BattleMapNodeValue> OnRemoveEvent { get; set; }

        readonly HashSet<BattleMapGraph.INode> arrivedNodes = new HashSet<BattleMapGraph.INode>();
        int steps;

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

        /// <summary>
        /// The points a route passes: from its start through each of its spots in order, along
        /// the shortest way between them, to the goal when the map has one.
        /// </summary>
        public List<BattleMapGraph.INode> FindRoutePath(int routeNumber)
        {
            var stops = new List<BattleMapGraph.INode> { GetStartNode(routeNumber) };
            var route = Entity.Routes.FirstOrDefault(r => r.Number == routeNumber);
            if (route != null)
            {
                stops.AddRange(route.Spots.Select(s => FindEventNode(s.SpotKey)));
            }
            stops.Add(Graph.Nodes.FirstOrDefault(n => (n.Value.Event ?? n.Value.CompletedEvent)?.EventType == BattleMapEventType.GOAL));
            stops = stops.Where(n => n != null).ToList();

            var path = new List<BattleMapGraph.INode>();
            foreach (var stop in stops)
            {
                if (path.Count == 0)
                {
                    path.Add(stop);
                    continue;
                }
                if (path.Last() == stop) continue;
                path.AddRange(ShortestWay(path.Last(), stop).Skip(1));
            }
            return path;
        }

        /// <summary>The points from one point to another along the fewest ways (both included); just the start when there is no way.</summary>
        List<BattleMapGraph.INode> ShortestWay(BattleMapGraph.INode from, BattleMapGraph.INode to)
        {
            var previous = new Dictionary<BattleMapGraph.INode, BattleMapGraph.INode> { [from] = null };
            var queue = new Queue<BattleMapGraph.INode>();
            queue.Enqueue(from);
            while (queue.Count > 0 && !previous.ContainsKey(to))
            {
                var node = queue.Dequeue();
                foreach (var edge in node.Edges.Where(e => !previous.ContainsKey(e.To)))
                {
                    previous[edge.To] = node;
                    queue.Enqueue(edge.To);
                }
            }
            if (!previous.ContainsKey(to)) return new List<BattleMapGraph.INode> { from };
            var way = new List<BattleMapGraph.INode>();
            for (var node = to; node != null; node = previous[node])
            {
                way.Insert(0, node);
            }
            return way;
        }

        /// <summary>
        /// Carries every living squad on by the given seconds. The first squad that stops at an
        /// event stops the map there (State Event); when every living squad is at its goal the
        /// map is at its goal.
        /// </summary>
        public void Move(float seconds)
        {
            if (State == BattleMapStateType.Goal || State == BattleMapStateType.Event) return;

            foreach (var squad in Squads.Where(s => s.IsAlive))
            {
                var from = squad.EventNode;
                var reached = squad.Step(seconds);
                if (reached != null && arrivedNodes.Add(reached))
                {
                    var edge = from?.Edges.FirstOrDefault(e => e.To == reached);
                    if (edge != null) OnFirstArriveEdge?.Invoke(edge);
                    OnFirstArriveNode?.Invoke(reached.Value);
                    foreach (var near in reached.Edges.Select(e => e.To).Append(reached).Where(n => n.Value.HasEvent))
                    {
                        OnAddEvent?.Invoke(near.Value);
                    }
                }
                if (squad.Path != null && squad.Path.IsReadyForEvent)
                {
                    CurrentEventNode = squad.EventNode;
                    CurrentEventSquad = squad;
                    State = BattleMapStateType.Event;
                    return;
                }
            }

            // With every squad down the quest has failed: the map does not reach its goal.
            var living = Squads.Where(s => s.IsAlive).ToList();
            if (living.Count == 0) return;
            State = living.All(s => s.IsReachedGoal)
                ? BattleMapStateType.Goal
                : (++steps % 2 == 0 ? BattleMapStateType.UnitGroupIsRunning01 : BattleMapStateType.UnitGroupIsRunning02);
            OnUpdateFlag?.Invoke(steps);
        }

        /// <summary>Opens the event the map stopped at: a treasure the squad reached is picked up at once.</summary>
        public void ExecuteEvent()
        {
            var ev = CurrentEventNode?.Value.Event;
            if (ev != null && ev.EventType == BattleMapEventType.Treasure)
            {
                ev.IsSuccess = true;
                PickUp(ev);
            }
        }

        /// <summary>
        /// Closes the event: an event other than a fight is done; a fight stays on the map until
        /// it is won. The squads go on.
        /// </summary>
        public void EndEvent()
        {
            var node = CurrentEventNode;
            if (node?.Value.Event != null && node.Value.Event.EventType != BattleMapEventType.Enemy)
            {
                node.Value.Event.Complete();
            }
            if (node != null && node.Value.Event == null)
            {
                RemoveEvent(node.Value);
            }
            CurrentEventSquad?.EndEvent();
            CurrentEventNode = null;
            CurrentEventSquad = null;
            State = BattleMapStateType.UnitGroupIsRunning01;
        }

        internal void PickUp(BattleMapEvent ev)
        {
            if (!PickedUpEvents.Contains(ev)) PickedUpEvents.Add(ev);
        }

        internal void RemoveEvent(BattleMapNodeValue node)
        {
            OnRemoveEvent?.Invoke(node);
        }
    }
}

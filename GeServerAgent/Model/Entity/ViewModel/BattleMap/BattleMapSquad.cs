using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Utility;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>
    /// A squad moving on a battle map: the route it follows node by node, the node it stands on,
    /// how long it still waits, and the work it does at an event.
    /// </summary>
    public class BattleMapSquad
    {
        /// <summary>Seconds a squad takes from one point to the next.</summary>
        public const float SecondsPerEdge = 0.5f;
        /// <summary>Seconds a squad works at a treasure or blockade it can handle.</summary>
        public const float SecondsOfWork = 2.0f;

        readonly BattleMap map;
        List<BattleMapGraph.INode> route = new List<BattleMapGraph.INode>();
        int routePosition;
        float edgeProgress;
        float waitSeconds;
        float waitTotal;

        public BattleMapSquad(BattleMap map, StageSquadEntity entity)
        {
            this.map = map;
            Entity = entity;
            SquadAbility = new BattleMapSquadAbility(this);
        }

        public StageSquadEntity Entity { get; private set; }
        public IEnumerable<StageUnitEntity> Units => Entity.Units;
        public BattleMapSquadAbility SquadAbility { get; private set; }
        /// <summary>Where the squad is on the map's grid.</summary>
        public Int2 Position { get; private set; }
        /// <summary>The way it faces: one step on the grid.</summary>
        public Int2 Direction { get; private set; } = new Int2(1, 0);
        public BattleMapGraph.INode EventNode { get; private set; }
        public BattleMapSquadPath Path { get; private set; }
        public int RouteNumber { get; private set; }
        /// <summary>The route's place in the map's order, from 0; -1 before the squad is given one.</summary>
        public int RouteIndex { get; private set; } = -1;

        public int CurrentHitPoint => Units.Sum(u => u.CurrentHitPoint.GetValueOrDefault());
        public int MaxHitPoint => Units.Sum(u => u.MaxHitPoint);
        public bool IsAlive => Units.Any(u => u.IsAlive);
        public bool IsReachedGoal => route.Count > 0 && routePosition >= route.Count - 1 && Path != null && !Path.IsWorking && !Path.IsReadyForEvent;
        public bool IsWaiting => waitSeconds > 0;
        /// <summary>How much of the wait has passed, 0 to 1.</summary>
        public float WaitingProgress => waitTotal <= 0 ? 1f : 1f - waitSeconds / waitTotal;

        public int TotalPower() => Entity.TotalPower();

        public void Wait(float seconds)
        {
            waitSeconds = seconds;
            waitTotal = seconds;
        }

        /// <summary>
        /// Puts the squad at the start of a route (numbered from 0 in the map's order). Given the
        /// route it is already on, as when the map is shown again after a fight, it keeps its place.
        /// </summary>
        public void SetRoute(int routeIndex)
        {
            var routes = map.Entity.Routes.OrderBy(r => r.Number).ToList();
            if (routeIndex < 0 || routeIndex >= routes.Count || routeIndex == RouteIndex) return;
            RouteIndex = routeIndex;
            RouteNumber = routes[routeIndex].Number;
            route = map.FindRoutePath(RouteNumber);
            routePosition = 0;
            edgeProgress = 0;
            EventNode = route.FirstOrDefault();
            Position = EventNode != null ? EventNode.Value.Position : new Int2(0, 0);
            Path = new BattleMapSquadPath();
        }

        /// <summary>
        /// Goes on by the given seconds: waits, works at the event it stands at, or walks to the
        /// next point. Returns the point reached this step, or null.
        /// </summary>
        internal BattleMapGraph.INode Step(float seconds)
        {
            if (!IsAlive || Path == null || route.Count == 0) return null;
            if (IsWaiting)
            {
                waitSeconds = System.Math.Max(0, waitSeconds - seconds);
                return null;
            }
            if (Path.IsReadyForEvent) return null;
            if (Path.IsWorking)
            {
                var ev = EventNode.Value.Event;
                if (ev == null)
                {
                    Path.State = BattleMapSquadPath.PathState.Running;
                    return null;
                }
                ev.WorkingProgress = System.Math.Min(1f, ev.WorkingProgress + seconds / SecondsOfWork);
                if (ev.WorkingProgress >= 1f)
                {
                    ev.IsSuccess = true;
                    map.PickUp(ev);
                    ev.Complete();
                    map.RemoveEvent(EventNode.Value);
                    Path.State = BattleMapSquadPath.PathState.Running;
                }
                return null;
            }
            if (routePosition >= route.Count - 1)
            {
                Path.State = BattleMapSquadPath.PathState.Stopped;
                return null;
            }

            Path.State = BattleMapSquadPath.PathState.Running;
            var from = route[routePosition];
            var to = route[routePosition + 1];
            Direction = new Int2(System.Math.Sign(to.Value.Position.x - from.Value.Position.x), System.Math.Sign(to.Value.Position.y - from.Value.Position.y));
            edgeProgress += seconds / SecondsPerEdge;
            if (edgeProgress < 1f) return null;

            edgeProgress = 0;
            routePosition++;
            EventNode = to;
            Position = to.Value.Position;
            var arrived = to.Value.Event;
            if (arrived != null)
            {
                if (SquadAbility.FindTriggerCount(arrived) != null)
                {
                    Path.State = BattleMapSquadPath.PathState.Working;
                }
                else if (arrived.EventType == BattleMapEventType.Enemy || arrived.EventType == BattleMapEventType.Scenario
                    || arrived.EventType == BattleMapEventType.Treasure || arrived.EventType == BattleMapEventType.Status
                    || arrived.EventType == BattleMapEventType.Blessing)
                {
                    Path.State = BattleMapSquadPath.PathState.ReadyForEvent;
                }
            }
            return to;
        }

        /// <summary>The event at the squad's point is over; it walks on.</summary>
        internal void EndEvent()
        {
            if (Path != null) Path.State = BattleMapSquadPath.PathState.Running;
        }
    }

    /// <summary>What a squad is doing on its route.</summary>
    public class BattleMapSquadPath
    {
        public enum PathState
        {
            Running,
            ReadyForEvent,
            Working,
            Stopped,
        }

        public PathState State { get; set; }
        public bool IsRunning => State == PathState.Running;
        public bool IsReadyForEvent => State == PathState.ReadyForEvent;
        public bool IsWorking => State == PathState.Working;
    }

    /// <summary>What a squad's units can do on the map: open treasures, pass blockades.</summary>
    public class BattleMapSquadAbility
    {
        readonly BattleMapSquad squad;

        public BattleMapSquadAbility(BattleMapSquad squad)
        {
            this.squad = squad;
        }

        /// <summary>How many living units have the treasure ability; null when none has it.</summary>
        public int? FindTriggerCount(BattleMapTreasureType type) =>
            Count(squad.Units.Where(u => u.IsAlive && u.Unit != null && u.Unit.HasTreasureAbility(type)).Count());

        /// <summary>How many living units have the blockade ability; null when none has it.</summary>
        public int? FindTriggerCount(BattleMapBlockadeType type) =>
            Count(squad.Units.Where(u => u.IsAlive && u.Unit != null && u.Unit.HasBlockadeAbility(type)).Count());

        /// <summary>How many units can handle the event: a blockade by its kind, a treasure box by opening it.</summary>
        public int? FindTriggerCount(BattleMapEvent ev)
        {
            var block = ev as BattleMapBlockEvent;
            if (block != null) return FindTriggerCount(block.Block);
            return ev != null && ev.EventType == BattleMapEventType.Treasure ? FindTriggerCount(BattleMapTreasureType.CanOpenTreasureBox) : null;
        }

        public bool IsExecutable(BattleMapEvent ev) => FindTriggerCount(ev) != null;

        static int? Count(int count) => count > 0 ? count : (int?)null;
    }
}

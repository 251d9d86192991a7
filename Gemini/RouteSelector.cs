/*
 * Assigns unit groups to routes greedily. Each Route counts the treasure gimmicks and blockades on
 * its path, and Priority scores how many of the remaining ones a group can trigger. Select
 * repeatedly takes the highest-scoring route and group pair over all pairs, and Route.Add sets the
 * group's route index and lowers the route's remaining counts. Because of that, later choices
 * favour groups that cover events earlier groups left over.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UnityEngine;

namespace Gemini
{
  public class RouteSelector
  {
    List<Route> routes = new List<Route>();

    public RouteSelector(List<BattleMapRoute> routes)
    {
      this.routes = routes.Select((r, i) => new Route(i, r)).ToList();
    }

    public void Select(List<BattleMapUnitGroup> unitGroups)
    {
      // Works on a copy, so removing assigned groups does not change the caller's list.
      unitGroups = unitGroups.ToList();

      while (unitGroups.Any())
      {
        Route selectedRoute = null;
        BattleMapUnitGroup selectedUnitGroup = null;
        // Scores are always far above this start value, so a pair is found whenever there is at
        // least one route and one group; with no routes the loop stops and the groups keep their
        // current route index.
        long maxPriority = int.MinValue;

        foreach (Route route in routes)
        {
          foreach (BattleMapUnitGroup unitGroup in unitGroups)
          {
            long priority = route.Priority(unitGroup);
            // A strict comparison means ties go to the first route in list order, then the first
            // group in list order.
            if (maxPriority < priority)
            {
              selectedRoute = route;
              selectedUnitGroup = unitGroup;
              maxPriority = priority;
            }
          }
        }

        if (selectedRoute == null)
        {
          break;
        }

        selectedRoute.Add(selectedUnitGroup);
        unitGroups.Remove(selectedUnitGroup);
      }
    }

    T FindMax<T>(List<T> items, System.Func<T, int> getPriority)
    {
      T selected = default(T);
      int maxPriority = int.MinValue;
      foreach (T item in items)
      {
        int priority = getPriority(item);
        if (maxPriority < priority)
        {
          maxPriority = priority;
          selected = item;
        }
      }
      return selected;
    }

    /// <summary>
    /// Tracks one route's unassigned event counts; these shrink as groups are added, so Priority
    /// depends on the order of assignment.
    /// </summary>
    class Route
    {
      int index;
      List<BattleMapUnitGroup> unitGroups = new List<BattleMapUnitGroup>();
      GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMapBlockEvent[] blocks;
      int boxEventCount;
      int mineEventCount;
      int takeEventCount;
      int fruitEventCount;
      int extractEventCount;
      int damageEventCount;
      int valleyEventCount;
      int riverEventCount;
      int doorEventCount;
      const int TreasurePriorityCount = 6;
      const int BlockPriorityCount = 4;

      public Route(int index, BattleMapRoute route)
      {
        this.index = index;
        // Blockades are taken from events whose type is Blockade, cast to the block event type,
        // and are then counted by block kind.
        blocks = route.Events.Where(ev => ev.EventType == BattleMapEventType.Blockade)
                      .Select(ev => ev as GeServerAgent.Model.Entity.ViewModel.BattleMap.BattleMapBlockEvent)
                      .ToArray();
        // Gimmick subtypes are compared as integers because EventSubType and the gimmick enum are
        // different types.
        boxEventCount = route.Events.Count(ev => (int)ev.EventSubType == (int)BattleMapEventGimmickSubType.GimmickBox);
        mineEventCount = route.Events.Count(ev => (int)ev.EventSubType == (int)BattleMapEventGimmickSubType.GimmickMine);
        takeEventCount = route.Events.Count(ev => (int)ev.EventSubType == (int)BattleMapEventGimmickSubType.GimmickTakenoko);
        fruitEventCount = route.Events.Count(ev => (int)ev.EventSubType == (int)BattleMapEventGimmickSubType.GimmickFruit);
        extractEventCount = route.Events.Count(ev => (int)ev.EventSubType == (int)BattleMapEventGimmickSubType.GimmickExtract);
        damageEventCount = blocks.Count(bk => bk.Block == BattleMapBlockadeType.DamageA);
        valleyEventCount = blocks.Count(bk => bk.Block == BattleMapBlockadeType.DamageB);
        riverEventCount = blocks.Count(bk => bk.Block == BattleMapBlockadeType.Rested);
        doorEventCount = blocks.Count(bk => bk.Block == BattleMapBlockadeType.Locked);
      }

      public void Add(BattleMapUnitGroup unitGroup)
      {
        // Each count loses what the new group can trigger, floored at 0; a route with 1 box and a
        // group that opens 2 keeps 0.
        boxEventCount = Mathf.Max(0, boxEventCount - TriggerCount(unitGroup, BattleMapTreasureType.Box));
        mineEventCount = Mathf.Max(0, mineEventCount - TriggerCount(unitGroup, BattleMapTreasureType.Mineral));
        takeEventCount = Mathf.Max(0, takeEventCount - TriggerCount(unitGroup, BattleMapTreasureType.Harvest));
        fruitEventCount = Mathf.Max(0, fruitEventCount - TriggerCount(unitGroup, BattleMapTreasureType.Jewel));
        extractEventCount = Mathf.Max(0, extractEventCount - TriggerCount(unitGroup, BattleMapTreasureType.ExtractSkill));
        damageEventCount = Mathf.Max(0, damageEventCount - BlockTriggerCount(unitGroup, BattleMapBlockadeType.DamageA));
        valleyEventCount = Mathf.Max(0, valleyEventCount - BlockTriggerCount(unitGroup, BattleMapBlockadeType.DamageB));
        riverEventCount = Mathf.Max(0, riverEventCount - BlockTriggerCount(unitGroup, BattleMapBlockadeType.Rested));
        doorEventCount = Mathf.Max(0, doorEventCount - BlockTriggerCount(unitGroup, BattleMapBlockadeType.Locked));
        unitGroup.RouteIndex = index;
        unitGroups.Add(unitGroup);
      }

      /// <summary>
      /// Packs the scores into one number: treasure terms from box down to extract in falling
      /// decimal places, then the free-slot count, all shifted left by 10^4 above the block terms.
      /// For example, an empty route with one box left and a group that can open two gives 1×100000
      /// + 10 = 100010, then 100010 × 10000 = 1000100000 plus any block score.
      /// </summary>
      public long Priority(BattleMapUnitGroup ug)
      {
        // Capping at the route's remaining count means a group only earns credit for events not
        // already covered.
        int triggerBoxCount = Mathf.Min(boxEventCount, TriggerCount(ug, BattleMapTreasureType.Box));
        int triggerMineCount = Mathf.Min(mineEventCount, TriggerCount(ug, BattleMapTreasureType.Mineral));
        int triggerTakeCount = Mathf.Min(takeEventCount, TriggerCount(ug, BattleMapTreasureType.Harvest));
        int triggerFruitCount = Mathf.Min(fruitEventCount, TriggerCount(ug, BattleMapTreasureType.Jewel));
        int triggerExtractCount = Mathf.Min(extractEventCount, TriggerCount(ug, BattleMapTreasureType.ExtractSkill));
        // Starts at 10 for an empty route and falls by one for each assigned group, so among
        // otherwise equal routes the emptier one wins.
        int remainCount = 10 - unitGroups.Count;
        int triggerDamageCount = Mathf.Min(damageEventCount, BlockTriggerCount(ug, BattleMapBlockadeType.DamageA));
        int triggerValleyCount = Mathf.Min(valleyEventCount, BlockTriggerCount(ug, BattleMapBlockadeType.DamageB));
        int triggerRiverCount = Mathf.Min(riverEventCount, BlockTriggerCount(ug, BattleMapBlockadeType.Rested));
        int triggerDoorCount = Mathf.Min(doorEventCount, BlockTriggerCount(ug, BattleMapBlockadeType.Locked));

        int treasurePriority = 100000 * triggerBoxCount + 10000 * triggerMineCount + 1000 * triggerTakeCount + 100 * triggerFruitCount + 10 * triggerExtractCount + remainCount;
        int blockPriority = 1000 * triggerDamageCount + 100 * triggerValleyCount + 10 * triggerRiverCount + triggerDoorCount;
        return treasurePriority * (long)System.Math.Pow(10, BlockPriorityCount) + blockPriority;
      }

      int TriggerCount(BattleMapUnitGroup ug, BattleMapTreasureType type)
      {
        // A type the squad ability does not report counts as 0 triggers.
        var triggerCount = ug.squad.SquadAbility.FindTriggerCount(type);
        return triggerCount == null ? 0 : triggerCount.Value;
      }

      int BlockTriggerCount(BattleMapUnitGroup ug, BattleMapBlockadeType type)
      {
        var triggerCount = ug.squad.SquadAbility.FindTriggerCount(type);
        return triggerCount == null ? 0 : triggerCount.Value;
      }
    }
  }
}

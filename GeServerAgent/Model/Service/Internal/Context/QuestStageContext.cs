using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace GeServerAgent.Model.Service.Internal.Context
{
    /// <summary>The stage being played: its record and the battle map the squads move on.</summary>
    public class QuestStageContext
    {
        public QuestStageState CurrentState { get; set; }
        public BattleMap CurrentMap { get; set; }
        /// <summary>Treasure boxes picked up by the squads, by the spot key of the fight they were won in.</summary>
        public Dictionary<string, BattleTreasureCount> BattleTreasures { get; } = new Dictionary<string, BattleTreasureCount>();

        /// <summary>The gold and treasure boxes the fight at the spot gave (none before it is won).</summary>
        public BattleTreasureCount GetBattleTreasureCount(string spotKey)
        {
            BattleTreasureCount count;
            return spotKey != null && BattleTreasures.TryGetValue(spotKey, out count) ? count : new BattleTreasureCount();
        }
    }

    /// <summary>What a won fight gave: gold and treasure boxes.</summary>
    public class BattleTreasureCount
    {
        public int GoldCount { get; set; }
        public int BoxCount { get; set; }
    }

    /// <summary>The stage's entity as the quest started it.</summary>
    public class QuestStageState
    {
        public QuestStageEntity Entity { get; set; }
    }
}

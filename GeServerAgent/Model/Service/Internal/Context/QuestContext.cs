using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Security;

namespace GeServerAgent.Model.Service.Internal.Context
{
    /// <summary>
    /// The quest the player is playing: what was started (kind, party, guest), the stage and its
    /// map, and the battle settings the player chose, kept while the quest lasts.
    /// </summary>
    public class QuestContext
    {
        public QuestType QuestType { get; set; }
        /// <summary>The name of the quest the stage belongs to (zone, event, dungeon...).</summary>
        public string QuestName { get; set; }
        public SecretInt PartyNo { get; set; } = new SecretInt(0);
        /// <summary>The key of the guest squad that went with the party, or empty.</summary>
        public string GuestKey { get; set; }
        public QuestStageContext Stage { get; set; }
        public List<UnitEntity> SupportUnits { get; set; } = new List<UnitEntity>();
        public SecretInt InitialSupportUnitCount { get; set; } = new SecretInt(0);
        /// <summary>The number of the quest's next battle turn: 1 at the start, one more after each turn.</summary>
        public SecretInt TotalTurn { get; set; } = new SecretInt(1);
        /// <summary>How many turns of the quest linked their medals.</summary>
        public SecretInt LinkPoint { get; set; } = new SecretInt(0);
        /// <summary>How the quest was started, for the retry button; null before any start.</summary>
        public QuestRetryInfo Retry { get; set; }

        public BattleAutoType BattleAuto { get; set; }
        public BattleAutoBurstType BattleAutoBurst { get; set; }
        public BattleAutoGuardianType BattleAutoGuardian { get; set; }
        public bool BattleAutoMenu { get; set; }
        public int BattleSpeed { get; set; }
        public int BattleMapSpeed { get; set; }
        /// <summary>Whether the versus-numbers rule (every squad fights in turn) holds for the quest.</summary>
        public bool IsVsNumbers { get; set; }

        public bool IsDungeonQuest => QuestType == QuestType.Dungeon;

        /// <summary>The squads on the map.</summary>
        public List<BattleMapSquad> Squads => Stage?.CurrentMap?.Squads ?? new List<BattleMapSquad>();
    }

    /// <summary>What a quest was started with, so that it can be started again the same way.</summary>
    public class QuestRetryInfo
    {
        /// <summary>The route each squad took, by the order of the living squads.</summary>
        public int[] InitialRouteNumbers { get; set; }
        public bool useMeal { get; set; }
        public MealEntity meal { get; set; }
    }
}

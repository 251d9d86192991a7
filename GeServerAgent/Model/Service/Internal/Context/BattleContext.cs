using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;

namespace GeServerAgent.Model.Service.Internal.Context
{
    /// <summary>
    /// One fight: the squad that fights it, the enemy squad at the spot, and how it ended. Kept
    /// from the server's answers to the fight's requests.
    /// </summary>
    public class BattleContext
    {
        /// <summary>The spot of the map the fight is at.</summary>
        public string SpotKey { get; set; }
        public BattleMapEnemyType EnemyType { get; set; }
        public bool IsRaid { get; set; }
        public string BackgroundResourceId { get; set; }
        public string BgmResourceId { get; set; }
        public BattleSquad AllyBattleSquad { get; set; } = new BattleSquad();
        public BattleSquad EnemyBattleSquad { get; set; } = new BattleSquad();
        /// <summary>Set from the last turn's answer: every enemy is down, or every ally.</summary>
        internal bool Won { get; set; }
        internal bool Lost { get; set; }

        public bool IsWin() => Won;

        public bool IsLose() => Lost;

        /// <summary>The fight is won: every enemy is down.</summary>
        public bool IsFinished() => Won;

        public long GetEnemySquadHp() => EnemyBattleSquad.Units.Sum(u => (long)u.CurrentHitPoint.GetValueOrDefault());

        public long GetEnemySquadMaxHp() => EnemyBattleSquad.Units.Sum(u => (long)u.MaxHitPoint);
    }

    /// <summary>A side of a fight.</summary>
    public class BattleSquad
    {
        public int SquadNumber { get; set; }
        public List<StageUnitEntity> Units { get; set; } = new List<StageUnitEntity>();
        public StageUnitEntity Guardian { get; set; }
        public BattleFormationEntity BattleFormation { get; set; }

        /// <summary>A guardian can be called while it is in the squad and its gauge is full.</summary>
        public bool IsGuardianAvailable => Guardian != null && Guardian.CurrentBurstGage >= System.Math.Max(1, Guardian.BurstGageMaxCount);
    }
}

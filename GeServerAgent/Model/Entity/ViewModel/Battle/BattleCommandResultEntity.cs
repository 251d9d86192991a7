using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;

namespace GeServerAgent.Model.Entity.ViewModel.Battle
{
    /// <summary>What one medal use did: its effects on each ally and enemy, step by step.</summary>
    public class BattleCommandResultEntity
    {
        public BattleCommandEntity Command { get; set; }
        /// <summary>The burst gauge gained from abilities the command set off.</summary>
        public long AfterBurstIncreaseValue { get; set; }
        public List<UnitEffect> AllyUnitEffects { get; set; } = new List<UnitEffect>();
        public List<UnitEffect> EnemyUnitEffects { get; set; } = new List<UnitEffect>();

        /// <summary>The effects of the command on one unit.</summary>
        public class UnitEffect
        {
            public StageUnitEntity TargetUnit { get; set; }
            public bool IsMainTarget { get; set; }
            public List<CommandStepEffect> StepEffects { get; set; } = new List<CommandStepEffect>();
        }

        /// <summary>One step of a command's effect on a unit and the unit's state after it.</summary>
        public class CommandStepEffect
        {
            public BattleMedalEffectType EffectType { get; set; }
            /// <summary>From 1.</summary>
            public int Step { get; set; }
            public int OrderNumber { get; set; }
            public BattleCommandResultState CommandState { get; set; }
            public long Heal { get; set; }
            public long Damage { get; set; }
            public long HpDelta { get; set; }
            public bool IsDiedThisEffect { get; set; }
            /// <summary>The status effects the step put on the unit.</summary>
            public List<BattleStatusEffectEntity> StatusEffects { get; set; } = new List<BattleStatusEffectEntity>();
            public StepUnitStatus StepUnitStatus { get; set; }
        }

        /// <summary>A unit's state after a step.</summary>
        public class StepUnitStatus
        {
            public long? CurrentHitPoint { get; set; }
            public long? MaxHitPoint { get; set; }
            public long? BurstGage { get; set; }
            public List<BattleStatusEffectEntity> StatusEffects { get; set; } = new List<BattleStatusEffectEntity>();
        }
    }
}

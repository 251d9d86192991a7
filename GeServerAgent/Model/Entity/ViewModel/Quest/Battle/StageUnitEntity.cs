using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Entity.ViewModel.Enemy;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>A unit as it stands in a stage's battle: an ally unit or guardian, or an enemy, with its current state.</summary>
    public class StageUnitEntity
    {
        public long? Id { get; set; }
        /// <summary>Its place among the allies or among the enemies.</summary>
        public int? Index { get; set; }
        public StageUnitKey Key { get; set; }
        public bool IsAlly { get; set; }
        public UnitType UnitType { get; set; }
        public long UnitId { get; set; }
        /// <summary>Set for a unit.</summary>
        public UnitEntity Unit { get; set; }
        /// <summary>Set for a guardian.</summary>
        public GuardianEntity Guardian { get; set; }
        /// <summary>Set for an enemy.</summary>
        public EnemyEntity Enemy { get; set; }
        public string Name { get; set; }
        public int? Level { get; set; }
        public BattleAttribute BattleAttribute { get; set; }
        public int MaxHitPoint { get; set; }
        public int? CurrentHitPoint { get; set; }
        public int CurrentAttack { get; set; }
        public int CurrentDefense { get; set; }
        public int? CurrentActivity { get; set; }
        public int CurrentEnmity { get; set; }
        public int CurrentBurstGage { get; set; }
        public int BurstGageMaxCount { get; set; }
        public MedalEntity ActiveSkillMedal { get; set; }
        public MedalEntity NextSkillMedal { get; set; }
        public MedalEntity BurstMedal { get; set; }
        public List<BattleStatusEffectEntity> BattleStatusEffects { get; set; } = new List<BattleStatusEffectEntity>();
        /// <summary>The skill medals the unit can draw and how many of each are in its set.</summary>
        public List<StageUnitMedalSet> SkillMedalSets { get; set; } = new List<StageUnitMedalSet>();
        /// <summary>The unit's abilities other than those of its squad's formation.</summary>
        public List<AbilityEntity> FormationExcludingAbilities { get; set; } = new List<AbilityEntity>();
        public bool IsBoss { get; set; }
        public bool IsActionable { get; set; }
        public bool IsSelectableMedal { get; set; }
        public bool BurstSealed { get; set; }
        public bool SkillSealed { get; set; }
        /// <summary>Where the enemy's HP bar is moved to, from its art.</summary>
        public float HpBarOffsetX { get; set; }
        public float HpBarOffsetY { get; set; }
        /// <summary>For an enemy drawn with a unit's art, that unit's id.</summary>
        public long? EnemyResourceUnitId { get; set; }

        /// <summary>The unit whose art it is drawn with: a unit's own, else that of an enemy drawn with a unit's art.</summary>
        public Lazy<long?> ResourceUnitId => new Lazy<long?>(() => Unit != null ? UnitId : EnemyResourceUnitId);

        /// <summary>The unit's place in its squad (its slot).</summary>
        public int SquadMemberId => Key?.SlotNumber ?? 0;

        public bool IsAlive => CurrentHitPoint.GetValueOrDefault() > 0;

        public UnitEntity GetUnit() => Unit;

        public EnemyEntity GetEnemy() => Enemy;

        public GuardianEntity GetGuardian() => Guardian;

        public bool IsBurstSeal() => BurstSealed;

        public bool IsSkillSeal() => SkillSealed;
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Enemy
{
    /// <summary>An enemy (master data): a unit, a monster or a guardian, with its art.</summary>
    public class EnemyEntity
    {
        public long? EnemyId { get; set; }
        public UnitType UnitType { get; set; }
        public string ResourceId { get; set; }
        public string Name { get; set; }
        /// <summary>The scale the enemy's art is drawn at.</summary>
        public float ResourceScale { get; set; } = 1f;
        public BattleAttribute BattleAttribute { get; set; }
        /// <summary>The monster has a Spine animation; otherwise a flat battle sprite is drawn.</summary>
        public bool IsSpineAnimationExist { get; set; }
        public string StandAnimationResourceId { get; set; }
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Ability
{
    /// <summary>An effect of an ability in battle, e.g. adding EffectValue to a medal type's count.</summary>
    public class AbilityBattleSpecEntity : AbilitySpecEntity
    {
        public AbilityBattleEffectType EffectType { get; set; }
        /// <summary>The medal type the effect adds to; null for effects on no medal.</summary>
        public BattleMedalType? AddMedalType { get; set; }
        public int? EffectValue { get; set; }
    }
}

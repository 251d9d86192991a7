using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Battle
{
    /// <summary>A status effect on a unit in battle, and how long it lasts (turns, uses, or for good).</summary>
    public class BattleStatusEffectEntity
    {
        public BattleStatusEffect Status { get; set; }
        public BattleStatusEffectSubType StatusEffectSubType { get; set; }
        public long EffectValue { get; set; }
        /// <summary>The text of the effect; "{0}" stands for its value.</summary>
        public string Description { get; set; }
        public int? RemainingTurn { get; set; }
        public int? RemainingCount { get; set; }

        public bool IsDurationTurn => RemainingTurn.HasValue;

        public bool IsDurationCount => RemainingCount.HasValue;

        public BattleStatusEffectSubType SubType() => StatusEffectSubType;

        public string MakeDescription() => string.IsNullOrEmpty(Description) ? string.Empty : Description.Replace("{0}", EffectValue.ToString());
    }
}

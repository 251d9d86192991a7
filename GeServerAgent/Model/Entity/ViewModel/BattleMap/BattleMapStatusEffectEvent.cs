using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>An event that puts a status effect on the squad that reaches it.</summary>
    public class BattleMapStatusEffectEvent : BattleMapEvent
    {
        public BattleStatusEffect StatusEffect { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.ViewModel.Battle
{
    /// <summary>What a status effect did to a unit at the end of a turn (a heal or poison): the change of HP and the HP after it.</summary>
    public class EndEffectResult
    {
        public BattleStatusEffectEntity Effect { get; set; }
        public long? Hp { get; set; }
        public long? HpDelta { get; set; }
        public long? EffectedValue { get; set; }
    }
}

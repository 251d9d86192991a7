using GeServerAgent.Model.Entity.ViewModel.Ability;

namespace GeServerAgent.Model.Entity.ViewModel.BattleFormation
{
    /// <summary>An ability a formation gives from a link level.</summary>
    public class BattleFormationAbilityEntity
    {
        public int LinkLevel { get; set; }
        public AbilityEntity Ability { get; set; }
    }
}

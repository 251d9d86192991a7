using GeServerAgent.Model.Entity.ViewModel.BattleMedal;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>A skill medal in a unit's battle set and how many of it the set holds.</summary>
    public class StageUnitMedalSet
    {
        public MedalEntity Medal { get; set; }
        public int Count { get; set; }
    }
}

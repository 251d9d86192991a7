using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMedal
{
    /// <summary>One effect of a medal and the icon that shows it.</summary>
    public class MedalEffectEntity
    {
        public BattleMedalEffectType EffectType { get; set; }
        public BattleMedalEffectIconType IconType { get; set; }
        public long EffectValue { get; set; }
    }
}

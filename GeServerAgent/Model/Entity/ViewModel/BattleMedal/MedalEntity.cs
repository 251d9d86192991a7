using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMedal
{
    /// <summary>A skill or burst medal of a unit and what it does.</summary>
    public class MedalEntity
    {
        public long MedalId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Level { get; set; }
        public string IconResourceId { get; set; }
        public string EffectResourceId { get; set; }
        public string SubEffectResourceId { get; set; }
        public string ShortEffectResourceId { get; set; }
        public BattleMedalType BattleMedalType { get; set; }
        public bool IsBurstMedal { get; set; }
        /// <summary>What a burst medal darkens while it is played.</summary>
        public BurstSkillBlackoutType BlackoutType { get; set; }
        public List<MedalEffectEntity> Effects { get; set; } = new List<MedalEffectEntity>();

        /// <summary>The icons of the medal's effects, in effect order, each once.</summary>
        public IEnumerable<BattleMedalEffectIconType> GetIconEffectTypes() => Effects.Select(e => e.IconType).Distinct();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace GeServerAgent.Model.Entity.ViewModel.Ability
{
    /// <summary>
    /// An ability of a unit, accessory, guardian or facility, from the ability master. Its effects
    /// (specs) are grouped by where they work: in battle, on the battle map, on the system, in the
    /// headquarter, in crafting.
    /// </summary>
    public class AbilityEntity
    {
        public long AbilityId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>The span the ability works in; null bounds are open.</summary>
        public DateTime? StartAt { get; set; }
        public DateTime? EndAt { get; set; }
        public List<AbilityBattleSpecEntity> BattleSpecs { get; set; } = new List<AbilityBattleSpecEntity>();
        public List<AbilitySpecEntity> BattleMapSpecs { get; set; } = new List<AbilitySpecEntity>();
        public List<AbilitySpecEntity> SystemSpecs { get; set; } = new List<AbilitySpecEntity>();
        public List<AbilitySpecEntity> HeadQuarterSpecs { get; set; } = new List<AbilitySpecEntity>();
        public List<AbilitySpecEntity> CraftSpecs { get; set; } = new List<AbilitySpecEntity>();

        /// <summary>Every spec of the ability, battle specs first.</summary>
        public IEnumerable<IAbilitySpec> GetAllSpecs()
        {
            return BattleSpecs.Cast<IAbilitySpec>()
                .Concat(BattleMapSpecs)
                .Concat(SystemSpecs)
                .Concat(HeadQuarterSpecs)
                .Concat(CraftSpecs);
        }
    }
}

/*
 * Builds an ability view from master data: the "ability" row gives the name, description and
 * period, and each "ability_spec" row with the same ability_id becomes one effect, filed into a
 * list by its category. GetAbility does the lookup and the sorting, and Fill copies the fields
 * every spec kind shares and hands the same object back so it can sit inside the Add calls.
 */
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Abilities of units, accessories, guardians and facilities: master ability (ability_id, name,
    /// description) and its effects, master ability_spec (ability_spec_id, ability_id, category
    /// Battle/BattleMap/System/HeadQuarter/Craft, description, icon_resource_id, and for battle
    /// effect_type, add_medal_type, effect_value).
    /// </summary>
    public partial class AbilityService
    {
        public static AbilityService Instance { get; } = new AbilityService();

        /// <summary>The ability with its effects; null when the master lacks it.</summary>
        public AbilityEntity GetAbility(long abilityId)
        {
            // Only the first row with the id counts; a second row with the same id in the master
            // is ignored.
            var row = MasterData.GetRows("ability").FirstOrDefault(r => r.GetLong("ability_id") == abilityId);
            if (row == null)
            {
                return null;
            }
            var ability = new AbilityEntity
            {
                AbilityId = abilityId,
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                StartAt = row.GetDate("start_at"),
                EndAt = row.GetDate("end_at"),
            };
            // Specs keep the master's row order within each list, and an ability with no spec rows
            // comes back with no specs added.
            foreach (var spec in MasterData.GetRows("ability_spec").Where(r => r.GetLong("ability_id") == abilityId))
            {
                switch (spec.GetString("category"))
                {
                    case "Battle":
                        // add_medal_type and effect_value are optional columns: a row without them
                        // gives null here, not a default number.
                        ability.BattleSpecs.Add(Fill(new AbilityBattleSpecEntity
                        {
                            EffectType = spec.GetEnum<AbilityBattleEffectType>("effect_type"),
                            AddMedalType = spec.Has("add_medal_type") ? spec.GetEnum<BattleMedalType>("add_medal_type") : (BattleMedalType?)null,
                            EffectValue = spec.Has("effect_value") ? spec.GetInt("effect_value") : (int?)null,
                        }, spec));
                        break;
                    case "BattleMap":
                        ability.BattleMapSpecs.Add(Fill(new AbilitySpecEntity(), spec));
                        break;
                    case "HeadQuarter":
                        ability.HeadQuarterSpecs.Add(Fill(new AbilitySpecEntity(), spec));
                        break;
                    case "Craft":
                        ability.CraftSpecs.Add(Fill(new AbilitySpecEntity(), spec));
                        break;
                    // "System" and any category text not matched above land here.
                    default:
                        ability.SystemSpecs.Add(Fill(new AbilitySpecEntity(), spec));
                        break;
                }
            }
            return ability;
        }

        /// <summary>
        /// Returns its argument so callers can fill and add in one expression; the generic type
        /// keeps the battle subtype for BattleSpecs.Add.
        /// </summary>
        static T Fill<T>(T spec, DataRecord row) where T : AbilitySpecEntity
        {
            spec.AbilitySpecId = row.GetLong("ability_spec_id");
            spec.Description = row.GetString("description");
            spec.IconResourceId = row.GetString("icon_resource_id");
            return spec;
        }
    }
}

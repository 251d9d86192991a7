using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The skill and burst medals of units and guardians: master medal (medal_id, name,
    /// description, battle_medal_type, is_burst, is_wide_range, icon_resource_id,
    /// effect_resource_id, blackout_type) and which unit has which, master unit_medal (unit_id, medal_id).
    /// </summary>
    public partial class MedalService
    {
        public static MedalService Instance { get; } = new MedalService();

        public MedalEntity GetSkillMedal(long medalId, int level)
        {
            return MakeMedal(FindMedal(medalId, false), level);
        }

        public MedalEntity GetBurstMedal(long medalId, int level)
        {
            return MakeMedal(FindMedal(medalId, true), level);
        }

        /// <summary>The unit's skill medals, at level 1.</summary>
        public List<MedalEntity> GetSkillMedalsByUnitId(long unitId)
        {
            return MedalsOfUnit(unitId, false).Select(r => MakeMedal(r, 1)).ToList();
        }

        /// <summary>The unit's burst medal at a level; null when the unit has none.</summary>
        public MedalEntity GetBurstMedalByUnitId(long unitId, int level = 1)
        {
            return MakeMedal(MedalsOfUnit(unitId, true).FirstOrDefault(), level);
        }

        /// <summary>The burst medal of the player's unit at its burst medal level.</summary>
        public MedalEntity GetBurstMedalByPlayerUnitId(long playerUnitId)
        {
            var unit = UnitService.Instance.GetUnit(playerUnitId);
            return unit == null ? null : GetBurstMedalByUnitId(unit.UnitId, unit.BurstMedalLevel);
        }

        /// <summary>Whether the medal strikes every enemy rather than one.</summary>
        public bool IsWideRangeMedal(long medalId, bool isBurstMedal)
        {
            var row = FindMedal(medalId, isBurstMedal);
            return row != null && row.GetBool("is_wide_range");
        }

        static DataRecord FindMedal(long medalId, bool isBurst)
        {
            return MasterData.GetRows("medal").FirstOrDefault(r => r.GetLong("medal_id") == medalId && r.GetBool("is_burst") == isBurst);
        }

        static IEnumerable<DataRecord> MedalsOfUnit(long unitId, bool isBurst)
        {
            return MasterData.GetRows("unit_medal")
                .Where(r => r.GetLong("unit_id") == unitId)
                .Select(r => FindMedal(r.GetLong("medal_id"), isBurst))
                .Where(r => r != null);
        }

        internal static MedalEntity MakeMedal(DataRecord row, int level)
        {
            return row == null ? null : new MedalEntity
            {
                MedalId = row.GetLong("medal_id"),
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                Level = level,
                IconResourceId = row.GetString("icon_resource_id"),
                EffectResourceId = row.GetString("effect_resource_id"),
                BattleMedalType = row.GetEnum<BattleMedalType>("battle_medal_type"),
                IsBurstMedal = row.GetBool("is_burst"),
                BlackoutType = row.GetEnum<BurstSkillBlackoutType>("blackout_type"),
            };
        }
    }
}

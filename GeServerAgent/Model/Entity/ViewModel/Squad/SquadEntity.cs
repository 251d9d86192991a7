using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Squad
{
    /// <summary>
    /// A squad of a party: the player units in its slots, its leader, guardian and battle
    /// formation, filled from the server's answer.
    /// </summary>
    public class SquadEntity : ISquadEntity
    {
        /// <summary>Finds a player unit by its id for slots whose unit the squad does not hold.</summary>
        public static Func<long, UnitEntity> UnitLookup { get; set; } = playerUnitId => Service.UnitService.Instance.GetUnit(playerUnitId);

        /// <summary>Finds a player guardian by its id when the squad does not hold it.</summary>
        public static Func<long, GuardianEntity> GuardianLookup { get; set; } = playerGuardianId => Service.GuardianService.Instance.GetGuardian(playerGuardianId);

        public long? PlayerSquadId { get; set; }
        public int PartyNumber { get; set; }
        public int SquadNumber { get; set; }
        public bool IsGuestSquad { get; set; }
        public string Name { get; set; }
        public long? LeaderPlayerUnitId { get; set; }
        public long? PlayerGuardianId { get; set; }
        public long BattleFormationId { get; set; }
        /// <summary>Player level the squad opens at.</summary>
        public int RequiredLevel { get; set; }
        /// <summary>The player's level when the squad was read.</summary>
        public int PlayerLevel { get; set; }
        /// <summary>Slot number to the player unit in it; null for an empty slot.</summary>
        public Dictionary<int, long?> SquadPlayerUnitIds { get; set; } = new Dictionary<int, long?>();
        /// <summary>The units the squad was read with, by player unit id.</summary>
        public Dictionary<long, UnitEntity> Units { get; set; } = new Dictionary<long, UnitEntity>();
        public GuardianEntity Guardian { get; set; }
        public BattleFormationEntity BattleFormation { get; set; }

        public string Key => $"{PartyNumber}_{SquadNumber}";

        public string GetPrimaryKey() => IsGuestSquad ? null : Key;

        public string GetName() => Name;

        /// <summary>The units in the slots, in slot order; empty slots are left out.</summary>
        public List<UnitEntity> GetAllUnits()
        {
            var units = new List<UnitEntity>();
            foreach (var slot in SquadPlayerUnitIds.OrderBy(kv => kv.Key))
            {
                if (!slot.Value.HasValue) continue;
                UnitEntity unit;
                if (!Units.TryGetValue(slot.Value.Value, out unit)) unit = UnitLookup?.Invoke(slot.Value.Value);
                if (unit != null) units.Add(unit);
            }
            return units;
        }

        public GuardianEntity GetGuardian()
        {
            if (!PlayerGuardianId.HasValue) return null;
            if (Guardian != null && Guardian.PlayerGuardianId.Value == PlayerGuardianId.Value) return Guardian;
            return GuardianLookup?.Invoke(PlayerGuardianId.Value);
        }

        public BattleFormationEntity GetBattleFormation() => BattleFormation;

        public int GetRequiredLevel() => RequiredLevel;

        /// <summary>Locked while the player has not reached the squad's level.</summary>
        public bool IsLock() => PlayerLevel < RequiredLevel;

        /// <summary>The total power of the units and the guardian.</summary>
        public int GetTotalPower()
        {
            var guardian = GetGuardian();
            return GetAllUnits().Sum(unit => (int)unit.TotalPower()) + (guardian?.TotalPower ?? 0);
        }

        /// <summary>A copy the party editor may change freely: its own slot and unit tables.</summary>
        public SquadEntity DeepClone()
        {
            var clone = (SquadEntity)MemberwiseClone();
            clone.SquadPlayerUnitIds = new Dictionary<int, long?>(SquadPlayerUnitIds);
            clone.Units = new Dictionary<long, UnitEntity>(Units);
            return clone;
        }

        /// <summary>The squad's activity: the mean of its units' activity, rounded down.</summary>
        public int GetActivityAdjust()
        {
            var units = GetAllUnits();
            return units.Count == 0 ? 0 : units.Sum(unit => (int)unit.Activity) / units.Count;
        }
    }
}

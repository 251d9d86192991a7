using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>A squad of another player (a friend, a stranger or a story guest) that can join a quest.</summary>
    public class GuestSquadEntity : ISquadEntity
    {
        /// <summary>The key the server knows the guest squad by; sent back when the quest starts with it.</summary>
        public string Key { get; set; }
        public int SquadNumber { get; set; }
        public GuestSquadType GuestSquadType { get; set; }
        public long FriendId { get; set; }
        public string GuestName { get; set; }
        public int GuestLevel { get; set; }
        public long LeaderUnitId { get; set; }
        public long? GuardianId { get; set; }
        public GuardianEntity Guardian { get; set; }
        public long BattleFormationId { get; set; }
        /// <summary>The total power the server counted for the squad.</summary>
        public long TotalPowerOnServer { get; set; }
        public List<GuestSquadUnitEntity> Units { get; set; } = new List<GuestSquadUnitEntity>();

        public string GetName() => GuestName;

        public List<UnitEntity> GetAllUnits() => Units.OrderBy(u => u.SlotNumber).Select(u => u.UnitEntity).Where(u => u != null).ToList();

        public GuardianEntity GetGuardian() => Guardian;

        public string GetPrimaryKey() => Key;

        /// <summary>The total power of the units and the guardian.</summary>
        public int GetTotalPower() => GetAllUnits().Sum(unit => (int)unit.TotalPower()) + (Guardian?.TotalPower ?? 0);

        /// <summary>The squad's activity: the mean of its units' activity, rounded down.</summary>
        public int GetActivityAdjust()
        {
            var units = GetAllUnits();
            return units.Count == 0 ? 0 : units.Sum(unit => (int)unit.Activity) / units.Count;
        }

        /// <summary>A guest squad is lent as it is; it is locked only when it has no unit.</summary>
        public bool IsLock() => Units.Count == 0;
    }
}

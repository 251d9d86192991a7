using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>A squad as it stands in a stage: the player's squad or the guest squad, with its units and guardian.</summary>
    public class StageSquadEntity
    {
        /// <summary>The key of the squad in the stage.</summary>
        public string Key { get; set; }
        public int PartyNumber { get; set; }
        public int SquadNumber { get; set; }
        public bool IsGuest { get; set; }
        public GuestSquadEntity GuestSquad { get; set; }
        public long BattleFormationId { get; set; }
        public BattleFormationEntity BattleFormation { get; set; }
        public Dictionary<int, long?> SquadPlayerUnitIds { get; set; } = new Dictionary<int, long?>();
        public List<StageUnitEntity> Units { get; set; } = new List<StageUnitEntity>();
        public StageUnitEntity Guardian { get; set; }

        /// <summary>The unit of the first slot.</summary>
        public UnitEntity LeaderUnit => Units.FirstOrDefault(u => u?.Unit != null)?.Unit;

        /// <summary>The total power of the squad's units.</summary>
        public int TotalPower() => Units.Where(u => u?.Unit != null).Sum(u => (int)u.Unit.TotalPower());

        /// <summary>The squad's activity: the mean of its units' activity, rounded down.</summary>
        public int Activity()
        {
            var units = Units.Where(u => u?.Unit != null).ToList();
            return units.Count == 0 ? 0 : units.Sum(u => (int)u.Unit.Activity) / units.Count;
        }
    }
}

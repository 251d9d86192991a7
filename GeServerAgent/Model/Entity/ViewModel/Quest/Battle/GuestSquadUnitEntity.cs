using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>A unit of a guest squad and its slot.</summary>
    public class GuestSquadUnitEntity
    {
        public int SlotNumber { get; set; }
        public long UnitId { get; set; }
        public UnitEntity UnitEntity { get; set; }
    }
}

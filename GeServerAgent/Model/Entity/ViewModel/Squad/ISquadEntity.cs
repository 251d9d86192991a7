using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Entity.ViewModel.Squad
{
    /// <summary>A squad as the quest and party screens show it, the player's or a guest's.</summary>
    public interface ISquadEntity
    {
        int SquadNumber { get; }

        string GetName();
        List<UnitEntity> GetAllUnits();
        GuardianEntity GetGuardian();
        /// <summary>The key of the squad; null for a guest squad.</summary>
        string GetPrimaryKey();
        int GetTotalPower();
        int GetActivityAdjust();
        bool IsLock();
    }
}

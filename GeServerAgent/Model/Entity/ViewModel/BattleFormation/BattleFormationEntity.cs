using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleFormation
{
    /// <summary>A battle formation: the panel position of each of the six slots, its abilities by link level, and whether the player owns it.</summary>
    public class BattleFormationEntity
    {
        public long BattleFormationId { get; set; }
        public string BattleFormationName { get; set; }
        public string BattleFormationDescription { get; set; }
        public int Level { get; set; }
        public long Price { get; set; }
        public bool IsHaving { get; set; }
        /// <summary>Index is the slot number less one; the value is the place on the 3x3 panel.</summary>
        public List<BattleFormationPosition> Positions { get; set; } = new List<BattleFormationPosition>();
        public List<BattleFormationAbilityEntity> Abilities { get; set; } = new List<BattleFormationAbilityEntity>();
    }
}

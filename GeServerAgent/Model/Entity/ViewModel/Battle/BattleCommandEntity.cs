/*
 * Holds one battle command: the stage unit that acts, the medal it uses, and an IsAuto flag.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;

namespace GeServerAgent.Model.Entity.ViewModel.Battle
{
    /// <summary>A medal a unit uses in a battle turn.</summary>
    public class BattleCommandEntity
    {
        public BattleCommandEntity()
        {
        }

        /// <summary>
        /// The unit and medal are stored as given, null included; IsAuto is false unless passed.
        /// </summary>
        public BattleCommandEntity(StageUnitEntity commandUserEntity, MedalEntity medal, bool isAuto = false)
        {
            CommandUserEntity = commandUserEntity;
            Medal = medal;
            IsAuto = isAuto;
        }

        public StageUnitEntity CommandUserEntity { get; set; }
        public MedalEntity Medal { get; set; }
        public bool IsAuto { get; set; }
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Service.ApiTask.Raid
{
    /// <summary>The answer to a raid battle start.</summary>
    public class RaidBattleStartResult
    {
        public RaidBattleStartState State { get; set; }
        /// <summary>Another raid boss is still there to be fought.</summary>
        public bool ExistActiveRaid { get; set; }
    }
}

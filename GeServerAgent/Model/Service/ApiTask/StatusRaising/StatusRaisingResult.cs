using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model.Service.ApiTask.StatusRaising
{
    /// <summary>The server's answer to raising a unit's status: the unit before and after.</summary>
    public class StatusRaisingResult
    {
        public UnitEntity before { get; set; }

        public UnitEntity after { get; set; }

        /// <summary>Expired when an item given had run out, and nothing was raised.</summary>
        public ItemUsageState itemUsageState { get; set; }
    }
}

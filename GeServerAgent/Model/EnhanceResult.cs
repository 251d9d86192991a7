using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace GeServerAgent.Model
{
    /// <summary>
    /// The server's answer to a unit enhance: the unit before and after, and what the enhance brought.
    /// </summary>
    public class EnhanceResult
    {
        public UnitEntity before { get; set; }

        public UnitEntity after { get; set; }

        public bool isGreatSuccess { get; set; }

        /// <summary>The enhance opened the next friendship point limit of the unit.</summary>
        public bool unlockFriendshipPointLimit { get; set; }

        /// <summary>Whether the items given as materials could be used (Expired when one had run out).</summary>
        public ItemUsageState itemUsageState { get; set; }
    }
}

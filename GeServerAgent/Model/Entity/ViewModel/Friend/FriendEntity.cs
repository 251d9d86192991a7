using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Friend
{
    /// <summary>Another player as the friend screens list them, with their leader and squad.</summary>
    public class FriendEntity
    {
        public long FriendId { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public long TotalPow { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime CreatedAt { get; set; }
        public FriendRequestStatusType FriendRequestStatus { get; set; }
        public long? LeaderUnitId { get; set; }
        public long? LeaderPlayerUnitId { get; set; }
        public int LeaderBurstLevel { get; set; }
        public long? GuardianId { get; set; }
        /// <summary>The units of the friend's squad and, at the same index, their burst levels.</summary>
        public List<long> UnitIds { get; set; } = new List<long>();
        public List<int> BurstLevels { get; set; } = new List<int>();
    }
}

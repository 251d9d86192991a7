namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A player who fought a raid boss, with the damage dealt.</summary>
    public class RaidJoinMemberEntity
    {
        public long PlayerId { get; set; }
        public long FriendId { get; set; }
        public string Name { get; set; }
        public int PlayerLevel { get; set; }
        public long UnitId { get; set; }
        public long PlayerUnitId { get; set; }
        public long Damage { get; set; }
        /// <summary>The player found the boss.</summary>
        public bool IsOwn { get; set; }
        public bool IsFriend { get; set; }
        public bool IsFriendRequestable { get; set; }
    }
}

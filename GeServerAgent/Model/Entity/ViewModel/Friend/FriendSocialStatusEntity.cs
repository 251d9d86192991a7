namespace GeServerAgent.Model.Entity.ViewModel.Friend
{
    /// <summary>The player's standing among friends: the id others find the player by, and the friend points held.</summary>
    public class FriendSocialStatusEntity
    {
        public long FriendId { get; set; }
        public long FriendPoint { get; set; }
    }
}

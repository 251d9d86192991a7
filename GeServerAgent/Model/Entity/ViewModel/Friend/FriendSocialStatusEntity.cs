namespace GeServerAgent.Model.Entity.ViewModel.Friend
{
    /// <summary>The player's standing among friends: the friend points held.</summary>
    public class FriendSocialStatusEntity
    {
        public long FriendPoint { get; set; }
    }
}

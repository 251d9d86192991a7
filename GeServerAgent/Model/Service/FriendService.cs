namespace GeServerAgent.Model.Service
{
    public partial class FriendService
    {
        public static FriendService Instance { get; } = new FriendService();
    }
}

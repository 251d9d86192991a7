/*
 * Guest squad sources, from FriendLeader (0) to OtherFriend (3).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum GuestSquadType
    {
        FriendLeader = 0,
        EpisodeGuest = 1,
        FriendSquad = 2,
        OtherFriend = 3,
    }
}

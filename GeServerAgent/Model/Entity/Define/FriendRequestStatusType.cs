/*
 * Friend request states numbered 0 to 6, with None as the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum FriendRequestStatusType
    {
        None = 0,
        Approve = 1,
        Pending = 2,
        Application = 3,
        close = 4,
        ready = 5,
        Recent = 6,
    }
}

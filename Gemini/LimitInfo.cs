using GeServerAgent.Model.Service;

namespace Gemini
{
    /// <summary>The player's current limits, read from LimitInfoService each time.</summary>
    public static class LimitInfo
    {
        public static int FriendCountLimit => LimitInfoService.Instance.LimitInfo.FriendCountLimit;

        public static int UnitCountLimit => LimitInfoService.Instance.LimitInfo.UnitCountLimit;
    }
}

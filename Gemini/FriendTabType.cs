namespace Gemini
{
    /// <summary>The tabs of the friend screen.</summary>
    public enum FriendTabType
    {
        Search = 0,
        List = 1,
        Waiting = 2,
        Offering = 3,
    }
}

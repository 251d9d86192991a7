/*
 * Six values, Main 0 through Other 5, each set explicitly.
 */
namespace Gemini
{
    /// <summary>
    /// ミッションのタブ。値はタブの並び順と同じ。
    /// </summary>
    public enum MissionTabType
    {
        Main = 0,
        Daily = 1,
        Weekly = 2,
        Event = 3,
        Campaign = 4,
        Other = 5,
    }
}

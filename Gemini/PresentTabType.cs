/*
 * Six tabs, All 0 through Received 5, each valued explicitly.
 */
namespace Gemini
{
    /// <summary>
    /// プレゼントのタブ。値はタブの並び順と同じ。
    /// </summary>
    public enum PresentTabType
    {
        All = 0,
        Unit = 1,
        Guardian = 2,
        Accessory = 3,
        Item = 4,
        Received = 5,
    }
}

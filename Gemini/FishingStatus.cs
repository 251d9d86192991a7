/*
 * Start, 0, is the default; the seven states take 0 to 6.
 */
namespace Gemini
{
    /// <summary>
    /// 釣りの進行状態
    /// </summary>
    public enum FishingStatus
    {
        Start,
        Wait,
        Battle,
        Finish,
        Success,
        Failure,
        Discovery,
    }
}

/*
 * Working, 0, is the default; Success and Failure are 3 and 4.
 */
namespace Gemini
{
    /// <summary>
    /// バトルマップのイベントの進行状態
    /// </summary>
    public enum BattleMapEventActionType
    {
        Working,
        MoveEvent,
        Reached,
        Success,
        Failure,
    }
}

/*
 * None, 0, is the default of an unset field; the other thirteen states take 1 to 13 in declaration
 * order.
 */
namespace Gemini
{
    /// <summary>
    /// バトルマップ画面の進行状態 (BattleMapModel.State)
    /// </summary>
    public enum BattleMapState
    {
        None,
        Pending,
        Initialize,
        Ready,
        Start,
        Run,
        Event,
        BattleStart,
        Battle,
        EndEvent,
        Confirm,
        Escape,
        Goal,
        Clear,
    }
}

/*
 * Values follow declaration order, so Command is 0, the default of an unset field, and Initialize
 * is 12.
 */
namespace Gemini
{
    /// <summary>
    /// バトルの進行状態
    /// </summary>
    public enum BattleLogicState
    {
        Command,
        Win,
        Lose,
        TurnStartAnim,
        Start,
        Standby,
        Exit,
        Compute,
        Link,
        Action,
        Return,
        ReliefConfirm,
        Initialize,
    }
}

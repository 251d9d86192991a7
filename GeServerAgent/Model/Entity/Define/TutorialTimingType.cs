/*
 * Tutorial timing kinds: DefaultEvent (0) or BattleMapOpen (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum TutorialTimingType
    {
        DefaultEvent = 0,
        BattleMapOpen = 1,
    }
}

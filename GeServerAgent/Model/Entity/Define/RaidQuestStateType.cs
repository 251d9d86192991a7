/*
 * States of a raid quest, numbered 0 to 9, with Challenging as the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidQuestStateType
    {
        Challenging = 0,
        Summoning = 1,
        Prepared = 2,
        Clear = 3,
        AbortForcing = 4,
        Start = 5,
        Win = 6,
        Call = 7,
        Hap = 8,
        Lose = 9,
    }
}

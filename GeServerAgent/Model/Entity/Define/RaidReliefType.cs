/*
 * Kinds of raid relief: Take (0) or TakeFollow (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidReliefType
    {
        Take = 0,
        TakeFollow = 1,
    }
}

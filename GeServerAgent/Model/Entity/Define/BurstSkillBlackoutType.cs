/*
 * Lists the targets a burst skill blackout applies to, from None (0) to All (4).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BurstSkillBlackoutType
    {
        None = 0,
        User = 1,
        AllyNotUser = 2,
        Enemy = 3,
        All = 4,
    }
}

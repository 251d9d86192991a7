/*
 * Reset periods for a count, from None (0) through NonReset (5).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum CountResetType
    {
        None = 0,
        Day = 1,
        Week = 2,
        Month = 3,
        Unlimited = 4,
        NonReset = 5,
    }
}

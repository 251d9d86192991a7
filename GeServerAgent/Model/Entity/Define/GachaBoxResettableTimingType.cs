/*
 * Box reset timing kinds: ReCommon (0) or ReFeatured (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaBoxResettableTimingType
    {
        ReCommon = 0,
        ReFeatured = 1,
    }
}

/*
 * Has a single member, Counter, which is also the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum MissionAchievementTimingType
    {
        Counter = 0,
    }
}

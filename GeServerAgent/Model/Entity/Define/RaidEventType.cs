/*
 * Raid event kinds: BATTLE (0) or BOSS (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidEventType
    {
        BATTLE = 0,
        BOSS = 1,
    }
}

/*
 * Has a single member, Summon, equal to the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidType
    {
        Summon = 0,
    }
}

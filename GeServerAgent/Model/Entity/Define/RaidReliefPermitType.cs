/*
 * Has a single member, Permit, equal to the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidReliefPermitType
    {
        Permit = 0,
    }
}

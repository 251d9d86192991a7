/*
 * Has a single member, Role, equal to the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum OrganizationConditionType
    {
        Role = 0,
    }
}

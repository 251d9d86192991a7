/*
 * Has a single member, Speed, equal to the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum OrganizationAttributeType
    {
        Speed = 0,
    }
}

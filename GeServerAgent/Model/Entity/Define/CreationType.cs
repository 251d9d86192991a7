/*
 * Has a single member, Non, which is also the enum's default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum CreationType
    {
        Non = 0,
    }
}

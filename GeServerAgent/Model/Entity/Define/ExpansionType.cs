/*
 * Has a single member, Unit, which is also the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExpansionType
    {
        Unit = 0,
    }
}

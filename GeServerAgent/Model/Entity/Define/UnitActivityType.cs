/*
 * Battle and BATTLE share the value 0; Expedition is 1 and EXPLORE is 2.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum UnitActivityType
    {
        Battle = 0,
        BATTLE = 0,
        Expedition = 1,
        EXPLORE = 2,
    }
}

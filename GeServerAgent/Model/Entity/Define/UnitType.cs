/*
 * Kinds of unit, from Player (0) through Guardian (6), each with its own value.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum UnitType
    {
        Player = 0,
        GlamourPlayer = 1,
        ChoiceUnit = 2,
        Unit = 3,
        Enemy = 4,
        Monster = 5,
        Guardian = 6,
    }
}

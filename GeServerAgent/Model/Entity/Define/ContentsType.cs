/*
 * Content kinds numbered 0 to 5, with UnitControl as the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ContentsType
    {
        UnitControl = 0,
        HeadquarterSmith = 1,
        Tower = 2,
        SquadNumber4 = 3,
        SquadNumber5 = 4,
        ACCESSORY = 5,
    }
}

/*
 * Sources of a stage drop: five boxes (0 to 4), then treasure through extraction (5 to 9), then
 * SubjugatedEnemy (10).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum StageDropItemType
    {
        BoxA = 0,
        BoxB = 1,
        BoxC = 2,
        BoxD = 3,
        BoxE = 4,
        treasure = 5,
        acquisition = 6,
        mining = 7,
        harvest = 8,
        extraction = 9,
        SubjugatedEnemy = 10,
    }
}

/*
 * Five gimmick sub-kinds with values 0 to 4, one name each.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapEventGimmickSubType
    {
        GimmickBox = 0,
        GimmickMine = 1,
        GimmickTakenoko = 2,
        GimmickFruit = 3,
        GimmickExtract = 4,
    }
}

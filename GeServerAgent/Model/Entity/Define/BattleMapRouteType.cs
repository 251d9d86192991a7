/*
 * Only Main is named, at 0, so default(BattleMapRouteType) is Main.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapRouteType
    {
        Main = 0,
    }
}

/*
 * Auto modes 0 to 2; OFF is 0, so it is the default.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleAutoType
    {
        OFF = 0,
        Mannual = 1,
        HalfMannual = 2,
    }
}

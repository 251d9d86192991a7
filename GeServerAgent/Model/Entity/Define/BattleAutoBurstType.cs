/*
 * A single named value, Mannual, at 0, the enum's default.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleAutoBurstType
    {
        Mannual = 0,
    }
}

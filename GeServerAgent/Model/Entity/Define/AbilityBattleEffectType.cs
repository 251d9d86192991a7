/*
 * Two effect kinds with values 0 and 1, one name each.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum AbilityBattleEffectType
    {
        加算数値 = 0,
        AddMedalValue = 1,
    }
}

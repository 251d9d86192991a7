/*
 * Maps each unit animation type to the animation name string used for playback, returning an empty
 * string for any type without a mapping.
 */
namespace Gemini
{
  public static class BattleMapUnitAnimationNameExtensions
  {
    public static string GetName(this BattleMapUnitAnimationType type)
    {
      switch (type)
      {
        case BattleMapUnitAnimationType.Wait: return "stand";
        case BattleMapUnitAnimationType.Run: return "dash";
        case BattleMapUnitAnimationType.Working: return "working";
        case BattleMapUnitAnimationType.FeelingUp: return "feeling_up";
        case BattleMapUnitAnimationType.FeelingDown: return "feeling_down";
        case BattleMapUnitAnimationType.Damage: return "damage";
        case BattleMapUnitAnimationType.Discovery: return "discovery";
        case BattleMapUnitAnimationType.Attack: return "skill_A";
        // RandomUtil.Bool(0.5f) is called on every lookup, so two calls for PickUp can return
        // different names.
        case BattleMapUnitAnimationType.PickUp: return RandomUtil.Bool(0.5f) ? "pick_A" : "pick_B";
        default: return string.Empty;
      }
    }
  }
}

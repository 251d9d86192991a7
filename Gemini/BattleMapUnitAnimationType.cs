namespace Gemini
{
  /// <summary>
  /// The motions a squad's figure plays on the battle map; GetName gives each its clip name.
  /// </summary>
  public enum BattleMapUnitAnimationType
  {
    Wait,
    Run,
    Working,
    FeelingUp,
    FeelingDown,
    Damage,
    Discovery,
    Attack,
    PickUp,
  }
}

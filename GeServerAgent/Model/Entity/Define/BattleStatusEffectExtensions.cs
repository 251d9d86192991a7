/*
 * Gives each BattleStatusEffect a fixed display label.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public static class BattleStatusEffectExtensions
    {
        /// <summary>
        /// The display name of the status effect.
        /// </summary>
        public static string GetLabel(this BattleStatusEffect statusEffect)
        {
            // Heal and Poison have fixed labels; any other value, such as a number cast into the
            // enum, falls back to its ToString name or digits.
            switch (statusEffect)
            {
                case BattleStatusEffect.Heal:
                    return "回復";
                case BattleStatusEffect.Poison:
                    return "毒";
                default:
                    return statusEffect.ToString();
            }
        }
    }
}

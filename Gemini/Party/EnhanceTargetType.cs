/*
 * Enhancement targets: Unit, Guardian, Accessory and Weapon, valued zero to three.
 */
namespace Gemini.Party
{
    public enum EnhanceTargetType
    {
        Unit,
        Guardian,
        Accessory,
        Weapon
    }
}

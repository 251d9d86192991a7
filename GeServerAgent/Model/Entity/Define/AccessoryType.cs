/*
 * Accessory kinds 0 to 5, each under several names; parsing accepts any name, but ToString gives
 * just one per value.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum AccessoryType
    {
        Earring = 0,
        Earrings = 0,
        EARRINGS = 0,
        Bracelet = 1,
        BRACELET = 1,
        Ring = 2,
        FingerRing = 2,
        RING = 2,
        Necklace = 3,
        Neckless = 3,
        NECKLEST = 3,
        HairOrnament = 4,
        HAIR_ORNAMENT = 4,
        Weapon = 5,
        WEAPON = 5,
    }
}

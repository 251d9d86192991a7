namespace GeServerAgent.Model.Entity.Define
{
    public enum AccessoryType
    {
        Earring = 0,
        Bracelet = 1,
        Ring = 2,
        Necklace = 3,
        HairOrnament = 4,
        Weapon = 5,
        Neckless = 6,
        Earrings = 7,
        FingerRing = 8,
        NECKLEST = 9,
        EARRINGS = 10,
        BRACELET = 11,
        RING = 12,
        HAIR_ORNAMENT = 13,
        WEAPON = 14,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Rarity of a unit, guardian, accessory or item, from 1 (lowest) to 5; the medal names (BRONZE to RAINBOW), the letter names (C/N to UR) and the long names are other names of the same five grades.
    /// </summary>
    public enum Rarity
    {
        NothingNone = 0,
        none = 0,
        N = 1,
        C = 1,
        RarityC = 1,
        R1ness = 1,
        R = 2,
        BRONZE = 2,
        VarietyBronze = 2,
        RarityR = 2,
        Bronze = 2,
        RARE = 2,
        SR = 3,
        SILVER = 3,
        UncapstarSilver = 3,
        RaritySR = 3,
        Silver = 3,
        SELECTIVE_RARE = 3,
        SSR = 4,
        GOLD = 4,
        UncapstarGold = 4,
        RaritySSR = 4,
        Gold = 4,
        SUPER_RARE = 4,
        UR = 5,
        RAINBOW = 5,
        UncapstarRainbow = 5,
        RainbowRare = 5,
        RarityUR = 5,
        Rainbow = 5,
        UNIQUE = 5,
    }
}

/*
 * Kinds of condition an expedition task can set, numbered 0 to 15 without gaps; some pair a single
 * value with a range form, such as Rarity beside RarityRange.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExpeditionTaskConditionType
    {
        Level = 0,
        UncapCount = 1,
        RarityRange = 2,
        FriendshipRange = 3,
        TotalPowerRange = 4,
        Rarity = 5,
        Ability = 6,
        CombatType = 7,
        FavoriteTaste = 8,
        SpecialDislike = 9,
        Trinket = 10,
        Name = 11,
        Food = 12,
        UnitCount = 13,
        TotalPower = 14,
        Unit = 15,
    }
}

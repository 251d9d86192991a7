/*
 * Treasure rarity names with values 0 to 3, BRONZE first, RAINBOW last.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapTreasureRarityType
    {
        BRONZE = 0,
        SILVER = 1,
        GOLD = 2,
        RAINBOW = 3,
    }
}

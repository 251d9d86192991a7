/*
 * Gift item kinds for a unit, from Book (0) to Doll (3).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum UnitGiftItemType
    {
        Book = 0,
        Flower = 1,
        Perfume = 2,
        Doll = 3,
    }
}

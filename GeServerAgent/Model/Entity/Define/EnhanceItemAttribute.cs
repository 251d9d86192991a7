/*
 * Attributes of an enhance item, from None (0) through Violet (13), each with its own distinct
 * value.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum EnhanceItemAttribute
    {
        None = 0,
        Fire = 1,
        Ice = 2,
        Soil = 3,
        Wind = 4,
        Light = 5,
        Dark = 6,
        Red = 7,
        Red2 = 8,
        Blue = 9,
        Wood = 10,
        Greed = 11,
        Yellow = 12,
        Violet = 13,
    }
}

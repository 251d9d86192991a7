/*
 * Colors for a profile degree's words, from Black (0) through Brown (8), each with a distinct
 * value.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ProfileDegreeWordColorType
    {
        Black = 0,
        Tea = 1,
        Red = 2,
        Purple = 3,
        Blue = 4,
        LightBlue = 5,
        Orange = 6,
        Green = 7,
        Brown = 8,
    }
}

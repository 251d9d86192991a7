/*
 * Office screen tabs with fixed values, Dear as zero to Item as four.
 */
namespace Gemini.Office
{
    public enum OfficeTabType
    {
        Dear = 0,
        Reference = 1,
        Friend = 2,
        Scenario = 3,
        Item = 4,
    }
}

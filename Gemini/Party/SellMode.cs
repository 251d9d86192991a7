/*
 * Two sell modes: Select, valued zero, and Bulk, valued one.
 */
namespace Gemini.Party
{
    public enum SellMode
    {
        Select = 0,
        Bulk = 1,
    }
}

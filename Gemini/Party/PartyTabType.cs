/*
 * Party screen tabs with explicit values, Edit zero through Sell six.
 */
namespace Gemini.Party
{
    public enum PartyTabType
    {
        Edit = 0,
        GuestEdit = 1,
        List = 2,
        Enhance = 3,
        StatusRaising = 4,
        LimitBreak = 5,
        Sell = 6,
    }
}

/*
 * Party slot groups with explicit values zero to three, GuestUnits last.
 */
namespace Gemini.Party
{
    public enum Mode
    {
        MemberUnits = 0,
        Support = 1,
        Guardian = 2,
        GuestUnits = 3,
    }
}

/*
 * Declares a single Skip method for implementers in the gacha animation namespace.
 */
namespace Gemini.Gacha.Animation
{
    public interface IClickedInvoke
    {
        void Skip();
    }
}

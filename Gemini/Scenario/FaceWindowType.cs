/*
 * Four face window corners, LeftUp through RightDown, valued zero to three.
 */
namespace Gemini.Scenario
{
    public enum FaceWindowType
    {
        LeftUp,
        LeftDown,
        RightUp,
        RightDown
    }
}

/*
 * Four face window corners in lowercase, leftup zero to rightdown three, same order as
 * FaceWindowType.
 */
namespace Gemini.Scenario
{
    public enum ScenarioFourFaceWindowType
    {
        leftup,
        leftdown,
        rightup,
        rightdown,
    }
}

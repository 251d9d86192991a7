/*
 * Colour names valued white zero to purple thirteen; the same name in ScenarioBackgroundColorType
 * has a value one higher.
 */
namespace Gemini.Scenario
{
    public enum ScenarioColorType
    {
        white,
        pure_white,
        black,
        gray,
        red,
        green,
        blue,
        pink,
        yellow,
        orange,
        brown,
        yello_green,
        light_blue,
        purple
    }
}

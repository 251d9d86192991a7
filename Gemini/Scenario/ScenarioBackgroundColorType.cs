/*
 * Background colour names; the same list as ScenarioColorType but with nature first, so every
 * later value is one higher.
 */
namespace Gemini.Scenario
{
    public enum ScenarioBackgroundColorType
    {
        nature,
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

/*
 * Nine pivot positions: Center, then the eight edges and corners clockwise from Top.
 */
namespace Gemini.Scenario
{
    public enum ScenarioBackgroundPivotType
    {
        Center,
        Top,
        RightTop,
        Right,
        RightDown,
        Down,
        LeftDown,
        Left,
        LeftTop
    }
}

/*
 * Visibility values: visible is zero, so a default value means visible.
 */
namespace Gemini.Scenario
{
    /// <summary>
    /// fafe_instanceで使う可視・不可視を表す列挙体
    /// </summary>
    public enum ScenarioSystemValueShowType
    {
        visible,
        hide
    }
}

/*
 * Scenario system commands: messageSpeed zero, ui one.
 */
namespace Gemini.Scenario
{
    public enum ScenarioSystemScenarioCommandType
    {
        // メッセージ表示速度
        messageSpeed,
        // UIの表示非表示
        ui
    }
}

/*
 * Defines the button colour choices: Red, Blue, Orange and Lock.
 */
namespace Gemini
{
    /// <summary>
    /// ボタンの色
    /// </summary>
    public enum ButtonColor
    {
        Red,
        Blue,
        Orange,
        Lock,
    }
}

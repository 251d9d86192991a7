/*
 * Progress can be read and written, Message only written; Show and Hide toggle the screen.
 */
namespace Gemini
{
    /// <summary>
    /// ローディング画面
    /// </summary>
    public interface ILoadingScreen
    {
        float Progress { get; set; }

        string Message { set; }

        void Show();

        void Hide();
    }
}

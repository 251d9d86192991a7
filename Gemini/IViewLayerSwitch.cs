/*
 * Initialize, Show and Hide a view layer, with IsVisible to read back.
 */
namespace Gemini
{
    /// <summary>
    /// ViewLayer の表示・非表示の切り替え方
    /// </summary>
    public interface IViewLayerSwitch
    {
        bool IsVisible { get; }

        void Initialize();

        void Show();

        void Hide();
    }
}

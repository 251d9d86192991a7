/*
 * Maps each AlbumMainPanel tab to the fixed label shown on its tab button, and returns an empty
 * label for any other value.
 */
namespace Gemini
{
    public static class AlbumMainPanelTabEx
    {
        public static string GetTabLabel(this AlbumMainPanel.Tab target)
        {
            switch (target)
            {
                case AlbumMainPanel.Tab.Main:
                    return "メイン";
                case AlbumMainPanel.Tab.Event:
                    return "イベント";
                default:
                    return "";
            }
        }
    }
}

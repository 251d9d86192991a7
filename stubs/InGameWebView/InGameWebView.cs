// Stand-in for the in-game web view plug-in: one native web page laid over the screen, placed
// over a UI rect as the UI camera sees it. Nothing is fetched or drawn; the view keeps the
// address, the rect and the camera it was given until it is destroyed.
using UnityEngine;

public static class InGameWebView
{
    /// <summary>The address of the page on show; null while no view is open.</summary>
    public static string Url { get; private set; }

    /// <summary>The UI rect the view covers.</summary>
    public static RectTransform ViewSpace { get; private set; }

    /// <summary>The camera that draws the UI the rect belongs to.</summary>
    public static Camera UiCamera { get; private set; }

    public static bool IsOpen => Url != null;

    /// <summary>Opens the view over the rect (or moves the open one there) and loads the address in it.</summary>
    public static void LoadUrlOnUI(string url, RectTransform viewSpace, Camera uiCamera)
    {
        Url = url;
        ViewSpace = viewSpace;
        UiCamera = uiCamera;
    }

    /// <summary>Closes the view; nothing happens when none is open.</summary>
    public static void Destroy()
    {
        Url = null;
        ViewSpace = null;
        UiCamera = null;
    }
}

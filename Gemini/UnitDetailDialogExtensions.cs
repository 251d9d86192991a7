namespace Gemini
{
    /// <summary>Opening a dialog named by its types.</summary>
    public static class UnitDetailDialogExtensions
    {
        /// <summary>
        /// Requests the dialog TDialog, shown in its view layer TView, under the dialog's name; the
        /// layer that takes the args' type opens it.
        /// </summary>
        public static void ShowDialog<TDialog, TView>(this SceneViewModel view, object args) where TView : ViewLayer
        {
            view.ShowDialog(typeof(TDialog).Name, args);
        }
    }
}

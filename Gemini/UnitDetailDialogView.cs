namespace Gemini
{
    /// <summary>The view layer the unit detail dialog is shown in.</summary>
    public class UnitDetailDialogView : ViewLayer
    {
    }
}

namespace Gemini
{
    /// <summary>
    /// The detail dialog as a unit icon opens it: the detail layer, which takes the
    /// DetailDialogArgs of the request.
    /// </summary>
    public class UnitDetailDialog : DetailLayer
    {
    }
}

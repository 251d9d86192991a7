namespace Gemini
{
    /// <summary>The dialogs of the fishing screen that its model asks to show.</summary>
    public enum FishingDialog
    {
        Bait,
        Area,
        Information,
        Note,
    }
}

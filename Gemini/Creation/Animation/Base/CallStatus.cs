namespace Gemini.Creation.Animation.Base
{
    /// <summary>Whether an animation step is called for the first time (to set it up) or again (to advance it).</summary>
    public enum CallStatus
    {
        Initialize,
        Update,
    }
}

namespace Gemini
{
    /// <summary>The state of a shooting stage: still playing, won (every monster down) or lost (every unit down).</summary>
    public enum STGResult
    {
        playing,
        succes,
        failer,
    }
}

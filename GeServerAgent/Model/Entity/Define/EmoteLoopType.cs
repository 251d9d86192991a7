namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>The body loops of an emote character, in the order of their timeline labels (EmoteAnimationConfig).</summary>
    public enum EmoteLoopType
    {
        Wait00 = 0,
        Wait01 = 1,
        Wait02 = 2,
        Run = 3,
        Walk = 4,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Animation state of a creation (craft/cook); the values index the creation animations' spine clip names.
    /// </summary>
    public enum CreationState
    {
        Walk = 0,
        Start = 1,
        CreationTime = 2,
        Success = 3,
        Failure = 4,
    }
}

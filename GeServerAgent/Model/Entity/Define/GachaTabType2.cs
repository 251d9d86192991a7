namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Left-panel gacha tab; toggle index i is value i + 1.
    /// </summary>
    public enum GachaTabType2
    {
        Limited = 1,
        Gem = 2,
    }
}

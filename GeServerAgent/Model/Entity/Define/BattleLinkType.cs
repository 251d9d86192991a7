namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Kind of medal link; a direct cast of the linked medals' BattleMedalType.
    /// </summary>
    public enum BattleLinkType
    {
        Unknown = -1,
        None = 0,
        Power = 1,
        Technique = 2,
        Bless = 3,
    }
}

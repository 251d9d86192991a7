namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Kind of battle medal; skill medals are 1 to 3 and share their values with BattleLinkType.
    /// </summary>
    public enum BattleMedalType
    {
        None = 0,
        Power = 1,
        Technique = 2,
        Bless = 3,
        Attack = 4,
        Heal = 5,
        Support = 6,
        Buff = 7,
        Recovery = 8,
        Technic = 9,
        Luck = 10,
        Battle = 11,
        Normal = 12,
        Field = 13,
    }
}

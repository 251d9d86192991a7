namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Element of a unit, guardian or route (0 none, 1 fire to 6 dark); the other names of an element share its value.
    /// </summary>
    public enum BattleAttribute
    {
        None = 0,
        NONE = 0,
        COMMON = 0,
        NonAttribute = 0,
        Fire = 1,
        FIRE = 1,
        Passive = 1,
        Water = 2,
        WATER = 2,
        Ice = 2,
        Offensive = 2,
        Wind = 3,
        WIND = 3,
        Thunder = 3,
        Defensive = 3,
        Earth = 4,
        EARTH = 4,
        Stone = 4,
        Soil = 4,
        All = 4,
        Light = 5,
        LIGHT = 5,
        Total = 5,
        Dark = 6,
        DARK = 6,
        Darkness = 6,
        Other = 6,
        Support = 7,
        Strength = 8,
    }
}

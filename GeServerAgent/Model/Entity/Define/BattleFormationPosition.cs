namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// A place on the formation's 3x3 panel: the column gives the base (front 0, center 3,
    /// back 6) and the row is added to it.
    /// </summary>
    public enum BattleFormationPosition
    {
        FRONT_0 = 0,
        FRONT_1 = 1,
        FRONT_2 = 2,
        CENTER_0 = 3,
        CENTER_1 = 4,
        CENTER_2 = 5,
        BACK_0 = 6,
        BACK_1 = 7,
        BACK_2 = 8,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    public enum UnitActivityType
    {
        Battle = 0,
        Expedition = 1,
        BATTLE = 2,
        EXPLORE = 3,
    }
}

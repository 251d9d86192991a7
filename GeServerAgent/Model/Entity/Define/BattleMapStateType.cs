namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapStateType
    {
        UnitGroupIsRunning01 = 0,
        UnitGroupIsRunning02 = 1,
        Goal = 2,
        /// <summary>The squads stopped at an event.</summary>
        Event = 3,
    }
}

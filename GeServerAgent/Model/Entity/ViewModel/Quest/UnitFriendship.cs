namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A unit's friendship before a stage and what the stage added (1/100 percent; 10000 is full).</summary>
    public class UnitFriendship
    {
        public int BeforeFriendShip { get; set; }
        public int AddFriendship { get; set; }
    }
}

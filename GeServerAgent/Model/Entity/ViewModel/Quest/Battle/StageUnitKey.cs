namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>Where a unit stands in a stage: its squad and its slot. Two keys with the same squad and slot are equal.</summary>
    public record StageUnitKey
    {
        public int SquadNumber { get; set; }
        public int SlotNumber { get; set; }
    }
}

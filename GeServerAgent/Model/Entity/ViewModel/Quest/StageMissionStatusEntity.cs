namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>One of a stage's missions (its stars) and whether the player has cleared it.</summary>
    public class StageMissionStatusEntity
    {
        public long MissionId { get; set; }
        public string Name { get; set; }
        public bool IsCleared { get; set; }
    }
}

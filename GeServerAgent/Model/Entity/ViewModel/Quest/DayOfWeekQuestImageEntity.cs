namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A schedule picture of the day-of-week quests.</summary>
    public class DayOfWeekQuestImageEntity
    {
        public string ResourceId { get; set; }
    }
}

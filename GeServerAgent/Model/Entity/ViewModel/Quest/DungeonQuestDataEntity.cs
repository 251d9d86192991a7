namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>The dungeon floor the player is on and the meal eaten for the dungeon.</summary>
    public class DungeonQuestDataEntity
    {
        public long DungeonQuestId { get; set; }
        public long StageId { get; set; }
        public long? MealSpecId { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A section of a dungeon and the stage it starts with.</summary>
    public class DungeonQuestSectionEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public QuestStageEntity firstStage { get; set; }
    }
}

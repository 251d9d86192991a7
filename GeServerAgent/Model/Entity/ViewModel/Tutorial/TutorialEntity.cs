using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Tutorial
{
    /// <summary>A step of the tutorial: when it runs, the story it plays and the stage it may send the player to.</summary>
    public class TutorialEntity
    {
        public int StepNumber { get; set; }
        public TutorialTimingType TimingType { get; set; }
        public UiSceneType UiSceneType { get; set; }
        public string ScenarioResourceId { get; set; }
        public long? AreaZoneStageId { get; set; }
    }
}

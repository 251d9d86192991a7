namespace GeServerAgent.Model.Entity.ViewModel.Tutorial
{
    /// <summary>A screen's tutorial story in the order it plays.</summary>
    public class TutorialUiSceneOrderEntity
    {
        public long TutorialUiSceneId { get; set; }
        public int Order { get; set; }
        public TutorialUiSceneEntity TutorialUiScene { get; set; }
    }
}

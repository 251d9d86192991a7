using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Tutorial
{
    /// <summary>A story that explains a screen the first time the player opens it.</summary>
    public class TutorialUiSceneEntity
    {
        public UiSceneType UiSceneType { get; set; }
        public string ScenarioResourceId { get; set; }
    }
}

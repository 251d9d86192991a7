namespace GeServerAgent.Model.Service
{
    public partial class TutorialUiSceneService
    {
        public static TutorialUiSceneService Instance { get; } = new TutorialUiSceneService();
    }
}

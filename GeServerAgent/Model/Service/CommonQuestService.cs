namespace GeServerAgent.Model.Service
{
    public partial class CommonQuestService
    {
        public static CommonQuestService Instance { get; } = new CommonQuestService();
    }
}

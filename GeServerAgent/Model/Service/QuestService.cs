namespace GeServerAgent.Model.Service
{
    public partial class QuestService
    {
        public static QuestService Instance { get; } = new QuestService();
    }
}

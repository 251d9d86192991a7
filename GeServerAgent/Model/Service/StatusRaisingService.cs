namespace GeServerAgent.Model.Service
{
    public partial class StatusRaisingService
    {
        public static StatusRaisingService Instance { get; } = new StatusRaisingService();
    }
}

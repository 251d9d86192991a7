namespace GeServerAgent.Model.Service
{
    public partial class TimeService
    {
        public static TimeService Instance { get; } = new TimeService();
    }
}

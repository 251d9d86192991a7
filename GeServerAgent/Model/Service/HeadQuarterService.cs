namespace GeServerAgent.Model.Service
{
    public partial class HeadQuarterService
    {
        public static HeadQuarterService Instance { get; } = new HeadQuarterService();
    }
}

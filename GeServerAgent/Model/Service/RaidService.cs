namespace GeServerAgent.Model.Service
{
    public partial class RaidService
    {
        public static RaidService Instance { get; } = new RaidService();
    }
}

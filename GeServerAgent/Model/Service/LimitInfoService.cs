namespace GeServerAgent.Model.Service
{
    public partial class LimitInfoService
    {
        public static LimitInfoService Instance { get; } = new LimitInfoService();
    }
}

namespace GeServerAgent.Model.Service
{
    public partial class AreaService
    {
        public static AreaService Instance { get; } = new AreaService();
    }
}

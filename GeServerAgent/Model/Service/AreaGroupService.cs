namespace GeServerAgent.Model.Service
{
    public partial class AreaGroupService
    {
        public static AreaGroupService Instance { get; } = new AreaGroupService();
    }
}

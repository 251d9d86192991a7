namespace GeServerAgent.Model.Service
{
    public partial class ResourceService
    {
        public static ResourceService Instance { get; } = new ResourceService();
    }
}

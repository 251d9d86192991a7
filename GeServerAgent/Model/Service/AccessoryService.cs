namespace GeServerAgent.Model.Service
{
    public partial class AccessoryService
    {
        public static AccessoryService Instance { get; } = new AccessoryService();
    }
}

namespace GeServerAgent.Model.Service
{
    public partial class ShopService
    {
        public static ShopService Instance { get; } = new ShopService();
    }
}

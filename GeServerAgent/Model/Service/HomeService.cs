namespace GeServerAgent.Model.Service
{
    public partial class HomeService
    {
        public static HomeService Instance { get; } = new HomeService();
    }
}

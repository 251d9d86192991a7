namespace GeServerAgent.Model.Service
{
    public partial class GachaService
    {
        public static GachaService Instance { get; } = new GachaService();
    }
}

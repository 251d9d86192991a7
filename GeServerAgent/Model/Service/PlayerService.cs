namespace GeServerAgent.Model.Service
{
    public partial class PlayerService
    {
        public static PlayerService Instance { get; } = new PlayerService();
    }
}

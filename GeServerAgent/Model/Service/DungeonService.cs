namespace GeServerAgent.Model.Service
{
    public partial class DungeonService
    {
        public static DungeonService Instance { get; } = new DungeonService();
    }
}

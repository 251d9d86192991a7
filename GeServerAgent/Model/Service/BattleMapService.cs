namespace GeServerAgent.Model.Service
{
    public partial class BattleMapService
    {
        public static BattleMapService Instance { get; } = new BattleMapService();
    }
}

namespace GeServerAgent.Model.Service
{
    public partial class BattleService
    {
        public static BattleService Instance { get; } = new BattleService();
    }
}

namespace GeServerAgent.Model.Service
{
    public partial class BattleFormationService
    {
        public static BattleFormationService Instance { get; } = new BattleFormationService();
    }
}

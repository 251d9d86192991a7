using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>A blockade on a route and its kind.</summary>
    public class BattleMapBlockEvent : BattleMapEvent
    {
        public BattleMapBlockadeType Block { get; set; }
    }
}

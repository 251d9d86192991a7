namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>A way between two points of a battle map, one per direction.</summary>
    public class BattleMapEdgeValue
    {
        public BattleMapEdgeValue(bool hide)
        {
            Hide = hide;
        }

        public bool Hide { get; set; }
    }
}

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>A page of a gacha's banner pager: its image and the unit it features, shown by priority.</summary>
    public class GachaPageEntity
    {
        public int Priority { get; set; }
        public string ResourceId { get; set; }
        public long? UnitId { get; set; }
    }
}

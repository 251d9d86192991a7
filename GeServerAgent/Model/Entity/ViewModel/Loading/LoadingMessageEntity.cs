namespace GeServerAgent.Model.Entity.ViewModel.Loading
{
    /// <summary>What a loading screen shows: an image (Type 1) or a unit with a tip (Type 2).</summary>
    public class LoadingMessageEntity
    {
        public int Type { get; set; }
        public string ImageResourceId { get; set; }
        public long UnitId { get; set; }
        public string Message { get; set; }
    }
}

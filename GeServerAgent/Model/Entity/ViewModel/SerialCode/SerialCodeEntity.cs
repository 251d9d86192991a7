namespace GeServerAgent.Model.Entity.ViewModel.SerialCode
{
    /// <summary>A serial code campaign the player can enter a code for.</summary>
    public class SerialCodeEntity
    {
        public long SerialCodeId { get; set; }
        public string SerialCodeText { get; set; }
    }
}

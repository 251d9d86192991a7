namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A key item that opens a quest (section) when NeedQuantity of it is used.</summary>
    public class QuestOpenItemEntity
    {
        public long OpenTargetId { get; set; }
        public int NeedQuantity { get; set; }
        public BaseItemEntity Item { get; set; }
    }
}

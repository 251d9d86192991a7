namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A key item that opens a quest (section) when NeedQuantity of it is used.</summary>
    public class QuestOpenItemEntity
    {
        public long QuestOpenItemId { get; set; }
        public long OpenTargetId { get; set; }
        /// <summary>What the item is, as the item list explains it.</summary>
        public string Infomation { get; set; }
        public int NeedQuantity { get; set; }
        public BaseItemEntity Item { get; set; }
    }
}

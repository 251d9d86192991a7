namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A tab of the item screen; Id is the ItemCategoryType.</summary>
    public class ItemCategoryEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}

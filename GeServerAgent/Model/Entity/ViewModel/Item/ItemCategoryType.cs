namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>The tabs of the item screen; the values are the ids of ItemCategoryEntity.</summary>
    public enum ItemCategoryType
    {
        Recovery = 0,
        Growth = 1,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    public enum ItemCategoryType
    {
        Recovery = 0,
        Growth = 1,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    public enum ConvertibleItemType
    {
        sf = 0,
    }
}

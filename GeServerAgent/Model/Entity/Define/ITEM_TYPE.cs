namespace GeServerAgent.Model.Entity.Define
{
    public enum ITEM_TYPE
    {
        EXTEND_DEVICE_STORAGE_LIMIT = 0,
        GACHA = 1,
    }
}

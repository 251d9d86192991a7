namespace GeServerAgent.Model.Entity.Define
{
    public enum MaterialPlaceEnum
    {
        Shop = 0,
        Fishing = 1,
        Expedition = 2,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaButtonType
    {
        PAY_50GEM = 0,
        PAY_500GEM = 1,
        PAY_50BRONZE = 2,
        PAY_5SILVER = 3,
        GEM_1 = 4,
        GEM_10 = 5,
        PLATFORM_1 = 6,
        PLATFORM_10 = 7,
        Gem = 8,
        GemContinuity = 9,
        TorvatraPoint = 10,
        TorvatraPointContinuity = 11,
        AnonymousGem = 12,
        AnonymousTorvatraPoint = 13,
        AnonymousGemContinuity = 14,
        AnonymousTorvatraPointContinuity = 15,
    }
}

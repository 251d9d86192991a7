namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>A gacha draw button; the names the panels give one button share its value.</summary>
    public enum GachaButtonType
    {
        PAY_50GEM = 0,
        PAY_500GEM = 1,
        PAY_50BRONZE = 2,
        PAY_5SILVER = 3,
        GEM_1 = 0,
        GEM_10 = 1,
        PLATFORM_1 = 2,
        PLATFORM_10 = 3,
        Gem = 0,
        GemContinuity = 1,
        TorvatraPoint = 2,
        TorvatraPointContinuity = 3,
        AnonymousGem = 0,
        AnonymousTorvatraPoint = 2,
        AnonymousGemContinuity = 1,
        AnonymousTorvatraPointContinuity = 3,
    }
}

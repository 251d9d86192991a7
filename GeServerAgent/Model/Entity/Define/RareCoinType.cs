/*
 * Rare coin kinds: Rainbow (0) and RainbowPlatinum (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RareCoinType
    {
        Rainbow = 0,
        RainbowPlatinum = 1,
    }
}

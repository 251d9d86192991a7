/*
 * Reward grades of an expedition area spot, from Super (0) to BonusRepair (2).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExpeditionAreaSpotRewardType
    {
        Super = 0,
        Great = 1,
        BonusRepair = 2,
    }
}

/*
 * Gacha kinds numbered 0 to 6, each with its own value.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaType
    {
        N1 = 0,
        LOTTERY = 1,
        Pickup = 2,
        Choose = 3,
        AnniversaryFixedGacha = 4,
        StepUpGacha = 5,
        Step = 6,
    }
}

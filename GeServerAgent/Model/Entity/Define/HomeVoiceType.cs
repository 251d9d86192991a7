/*
 * Occasions for a home voice, from HomeShow (0) through HomeStolen (5), each with a distinct
 * value.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum HomeVoiceType
    {
        HomeShow = 0,
        HomeTimeSlotShow = 1,
        HomeOccasional = 2,
        HomeCharacterTap = 3,
        HomeCharacterTappedRepeatedly = 4,
        HomeStolen = 5,
    }
}

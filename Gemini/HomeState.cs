/*
 * Nine named states valued 0 to 8, each set explicitly; Initialize is 0 and Ready, the highest, is
 * 8.
 */
namespace Gemini
{
    public enum HomeState
    {
        Initialize = 0,
        InTutorial = 1,
        InLoginBonus = 2,
        InLoginPopup = 3,
        InRaidDefeat = 4,
        InFriendPoint = 5,
        InPanelMissionCompleted = 6,
        InItemExpired = 7,
        Ready = 8,
    }
}

/*
 * Gacha tabs with several names per value; the values run from 0 to 14, and no member has the
 * value 8.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaTabType
    {
        Limited = 0,
        LimitedGacha = 0,
        LIMITED = 0,
        ByGem = 1,
        GemGacha = 1,
        GEM = 1,
        ByFriendPoint = 2,
        FriendPointGacha = 2,
        FriendGacha = 2,
        FRIEND = 2,
        ByTicket = 3,
        TicketGacha = 3,
        TICKET_GACHA = 3,
        BoxGacha = 4,
        Box = 4,
        StepUpGacha = 5,
        STEP_UP_GACHA = 5,
        ChoosePickup = 6,
        ChooseGachaPickup = 6,
        CHOOSE_PICKUP = 6,
        TorvatraPointGacha = 7,
        /// <summary>
        /// AnonymousGacha is 5, the same value as StepUpGacha and STEP_UP_GACHA, so these tabs
        /// compare equal.
        /// </summary>
        AnonymousGacha = 5,
        Normal = 9,
        Unknown = 10,
        List = 11,
        AnnFixGacha = 12,
        Today = 13,
        Item = 14,
    }
}

namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaTabType
    {
        Limited = 0,
        ByGem = 1,
        ByFriendPoint = 2,
        ByTicket = 3,
        BoxGacha = 4,
        StepUpGacha = 5,
        ChoosePickup = 6,
        GemGacha = 7,
        TorvatraPointGacha = 8,
        FriendPointGacha = 9,
        AnonymousGacha = 10,
        ChooseGachaPickup = 11,
        Normal = 12,
        Unknown = 13,
        LimitedGacha = 14,
        FriendGacha = 15,
        TicketGacha = 16,
        List = 17,
        AnnFixGacha = 18,
        Today = 19,
        Box = 20,
        CHOOSE_PICKUP = 21,
        FRIEND = 22,
        Item = 23,
        GEM = 24,
        LIMITED = 25,
        STEP_UP_GACHA = 26,
        TICKET_GACHA = 27,
    }
}

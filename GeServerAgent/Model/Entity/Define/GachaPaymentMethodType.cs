namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaPaymentMethodType
    {
        SoulStone = 0,
        PaidSoulStone = 1,
        TORVATRAPoint = 2,
        FriendPoint = 3,
        Ticket = 4,
        Item = 5,
        Gems = 6,
        Jewel = 7,
        Coin = 8,
        OneGachaTicket = 9,
        Free = 10,
        Paid = 11,
        GachaTicket = 12,
        GEM = 13,
        PAID_GEM = 14,
        PLATFORM = 15,
        Gem = 16,
        TorvatraPoint = 17,
        FRIEND = 18,
        DarkMatterAmulet = 19,
        LapisAmulet = 20,
    }
}

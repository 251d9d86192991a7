/*
 * Gacha payment methods where several names share one value, so they compare equal; a value's
 * ToString gives one of its names, not necessarily the name used in code.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum GachaPaymentMethodType
    {
        SoulStone = 0,
        Gems = 0,
        GEM = 0,
        Gem = 0,
        PaidSoulStone = 1,
        Paid = 1,
        PAID_GEM = 1,
        TORVATRAPoint = 2,
        PLATFORM = 2,
        TorvatraPoint = 2,
        FriendPoint = 3,
        FRIEND = 3,
        Ticket = 4,
        OneGachaTicket = 4,
        GachaTicket = 4,
        Item = 5,
        Jewel = 6,
        Coin = 7,
        Free = 8,
        DarkMatterAmulet = 9,
        LapisAmulet = 10,
    }
}

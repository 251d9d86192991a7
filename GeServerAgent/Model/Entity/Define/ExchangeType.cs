/*
 * Exchange kinds numbered 0 to 12, with no gaps and no shared values; Normal is the default value
 * 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExchangeType
    {
        Normal = 0,
        Event = 1,
        Again = 2,
        ExchangeEvent = 3,
        Reprint = 4,
        OnceOnly_2 = 5,
        Point = 6,
        Item = 7,
        RaidPoint = 8,
        EventTicketTraining = 9,
        EventTicketRaid = 10,
        ShopItem = 11,
        Common = 12,
    }
}

using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>A gacha ticket the player holds and the draw it pays for.</summary>
    public class CurrentTicketGachaEntity
    {
        public long ItemId { get; set; }
        public string Name { get; set; }
        public string IconResoureId { get; set; }
        public Rarity TicketRarity { get; set; }
        public int PossessionQuantity { get; set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss".</summary>
        public string ExpireAt { get; set; }
        public GachaType GachaType { get; set; }
        public GachaPaymentEntity GachaPayment { get; set; }
    }
}

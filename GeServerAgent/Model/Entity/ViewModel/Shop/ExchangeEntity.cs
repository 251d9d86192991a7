/*
 * A plain data holder with no logic for one exchange banner, with its description, destination
 * page, display priority, end time and one item given by type, sub id and quantity.
 */
using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Shop
{
    /// <summary>An exchange (a shop whose goods are paid with items), shown as a banner.</summary>
    public class ExchangeEntity
    {
        public long Id { get; set; }
        /// <summary>
        /// Kept as a raw int, while ExchangeType below is typed as an enum.
        /// </summary>
        public int ShopType { get; set; }
        public ExchangeType ExchangeType { get; set; }
        public string BannerResourceId { get; set; }
        public string Description { get; set; }
        public DestinationPageType DestinationPageType { get; set; }
        public int DisplayPriority { get; set; }
        public DateTime EndAt { get; set; }
        /// <summary>
        /// ItemType, SubId and Quantity together name a single item and its count.
        /// </summary>
        public ItemType ItemType { get; set; }
        public long SubId { get; set; }
        public int Quantity { get; set; }
    }
}

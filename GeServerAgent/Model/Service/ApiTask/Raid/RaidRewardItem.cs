namespace GeServerAgent.Model.Service.ApiTask.Raid
{
    /// <summary>An item a raid reward handed out, as the server's answer names it.</summary>
    public class RaidRewardItem
    {
        /// <summary>The item's ItemType, as a number.</summary>
        public int item_type { get; set; }
        public long item_id { get; set; }
        public int quantity { get; set; }
    }
}

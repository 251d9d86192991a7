namespace GeServerAgent.Model.Entity.ViewModel.SerialCode
{
    /// <summary>An item a serial code gave, as the server names its fields.</summary>
    public class RewardItem
    {
        /// <summary>An ItemType value.</summary>
        public int item_type { get; set; }
        public long item_id { get; set; }
        public int quantity { get; set; }
    }
}

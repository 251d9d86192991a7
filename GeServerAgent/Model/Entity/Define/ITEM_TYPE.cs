namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// The item types under the names the shop list uses.
    /// </summary>
    public static class ITEM_TYPE
    {
        /// <summary>An item that buys more slots (the expansion shop's item).</summary>
        public const ItemType EXTEND_DEVICE_STORAGE_LIMIT = ItemType.Expansion;

        /// <summary>A gacha ticket item, drawn when used at once.</summary>
        public const ItemType GACHA = ItemType.GACHA;
    }
}

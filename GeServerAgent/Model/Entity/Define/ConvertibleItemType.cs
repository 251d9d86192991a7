namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Item types that an item entity stands for but that are shown as something else.
    /// </summary>
    public static class ConvertibleItemType
    {
        /// <summary>A unit, shown with a unit icon.</summary>
        public const ItemType sf = ItemType.Unit;
    }
}

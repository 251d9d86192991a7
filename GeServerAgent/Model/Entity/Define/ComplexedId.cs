namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Names for the kinds an id of several parts stands for, as the item screens compare them
    /// with an item's ItemType.
    /// </summary>
    public static class ComplexedId
    {
        public static class ItemType
        {
            public const Define.ItemType Ingredient = Define.ItemType.Ingredients;
        }
    }
}

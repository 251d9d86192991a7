/*
 * Wraps an item so it appears as an unknown recipe. Most reads forward to the wrapped item, but
 * ItemType always reports UnknownRecipe and ResourceId is always null. Every setter except StartAt
 * and EndAt logs a warning and discards the value, so the wrapper never changes the wrapped item.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Utility;

namespace Gemini
{
    public class UnknownRecipeEntity : IItemEntity
    {
        /// <summary>
        /// Item that the forwarded reads go to; set once in the constructor.
        /// </summary>
        private IItemEntity BaseItemEntity { get; }
        public UnknownRecipeEntity(IItemEntity baseItemEntity)
        {
            BaseItemEntity = baseItemEntity;
        }
        public long Id { get => BaseItemEntity.Id; set => GeLogger.Warning("Could not set Id to UnknownRecipeEntity"); }
        /// <summary>
        /// The wrapped item's real type is hidden; code that needs it must read the wrapped item
        /// directly, as SimpleRecipeIconFactory does.
        /// </summary>
        public ItemType ItemType { get => ItemType.UnknownRecipe; set => GeLogger.Warning("Could not set ItemType to UnknownRecipeEntity"); }
        public string Name { get => BaseItemEntity.Name; set => GeLogger.Warning("Could not set Name to UnknownRecipeEntity"); }
        public string Description { get => BaseItemEntity.Description; set => GeLogger.Warning("Could not set Description to UnknownRecipeEntity"); }
        /// <summary>
        /// The wrapped item's resource id is never exposed.
        /// </summary>
        public string ResourceId { get => null; set => GeLogger.Warning("Could not set ResourceId to UnknownRecipeEntity"); }
        public int Quantity { get => BaseItemEntity.Quantity; set => GeLogger.Warning("Could not set Quantity to UnknownRecipeEntity"); }
        public Rarity? Rarity { get => BaseItemEntity.Rarity; set => GeLogger.Warning("Could not set Rarity to UnknownRecipeEntity"); }
        public DateTime UpdatedAt { get => BaseItemEntity.UpdatedAt; set => GeLogger.Warning("Could not set UpdatedAt to UnknownRecipeEntity"); }
        public DateTime? CreatedAt { get => BaseItemEntity.CreatedAt; set => GeLogger.Warning("Could not set CreatedAt to UnknownRecipeEntity"); }
        /// <summary>
        /// StartAt and EndAt are stored on the wrapper rather than forwarded, so they start null
        /// and can be set without a warning.
        /// </summary>
        public DateTime? StartAt { get; set; }
        public DateTime? EndAt { get; set; }
        /// <summary>
        /// The primary key and the new and gained checks forward to the wrapped item.
        /// </summary>
        public long GetPrimaryKey()
        {
            return BaseItemEntity.GetPrimaryKey();
        }

        public bool IsNew()
        {
            return BaseItemEntity.IsNew();
        }

        public bool IsGained()
        {
            return BaseItemEntity.IsGained();
        }

        public bool Having => BaseItemEntity.Having;
    }
}

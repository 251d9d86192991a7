using System;
using Gemini;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Xunit;

namespace Gemini.Tests
{
    public class EntityVm1Tests
    {
        [Fact]
        public void UnknownRecipeShowsTheWrappedItemsHoldingAndNewness()
        {
            var fresh = new BaseItemEntity { Id = 7, ItemType = ItemType.Dish, Quantity = 2, CreatedAt = DateTime.Now.AddHours(-2) };
            var recipe = new UnknownRecipeEntity(fresh);
            Assert.True(recipe.Having);
            Assert.True(recipe.IsNew());
            Assert.True(recipe.IsGained());
            Assert.Equal(ItemType.UnknownRecipe, recipe.ItemType);

            var old = new UnknownRecipeEntity(new BaseItemEntity { Id = 7, ItemType = ItemType.Dish, Quantity = 0, CreatedAt = DateTime.Now.AddDays(-2) });
            Assert.False(old.Having);
            Assert.False(old.IsNew());

            var neverHeld = new UnknownRecipeEntity(new BaseItemEntity { Id = 8, ItemType = ItemType.Dish });
            Assert.False(neverHeld.IsGained());
            Assert.NotEqual(recipe.GetPrimaryKey(), neverHeld.GetPrimaryKey());
        }
    }
}

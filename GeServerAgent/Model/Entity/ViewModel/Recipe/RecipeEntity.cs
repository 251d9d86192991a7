using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Recipe
{
    /// <summary>A cooking or crafting recipe: what it makes, from what, how long it takes, and whether the player knows it.</summary>
    public class RecipeEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public RecipeType RecipeType { get; set; }
        public long Exp { get; set; }
        /// <summary>Seconds to make one.</summary>
        public long RequiredSecond { get; set; }
        /// <summary>What one success makes.</summary>
        public BaseItemEntity DefaultItem { get; set; }
        /// <summary>Set when the recipe makes an accessory.</summary>
        public AccessoryType? ResultAccessoryType { get; set; }
        public List<Material> MaterialList { get; set; } = new List<Material>();
        /// <summary>Chance (0 to 1) of each result.</summary>
        public Dictionary<RecipeResultType, float> Probabilities { get; set; } = new Dictionary<RecipeResultType, float>();
        /// <summary>The item each result type gives.</summary>
        public List<Result> ResultList { get; set; } = new List<Result>();
        public bool IsPossessed { get; set; }
        /// <summary>What the player must do to learn the recipe.</summary>
        public string UnlockCondition { get; set; }

        public bool HasRecipe() => IsPossessed;

        /// <summary>The chance of a result, or -1 when the recipe does not tell it.</summary>
        public float GetProbability(RecipeResultType resultType) =>
            Probabilities != null && Probabilities.TryGetValue(resultType, out var probability) ? probability : -1f;

        /// <summary>An item a recipe takes and how many of it one making takes.</summary>
        public class Material
        {
            public BaseItemEntity item { get; set; }
            public int requiredQuantity { get; set; }
            public int accessoryPlusValue { get; set; }

            public bool hasEquipmentPlusValue() => item != null && item.ItemType == ItemType.Accessory && accessoryPlusValue > 0;
        }

        public class Result
        {
            public RecipeResultType type { get; set; }
            public BaseItemEntity item { get; set; }
        }
    }
}

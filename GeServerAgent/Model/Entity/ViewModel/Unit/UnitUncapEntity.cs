using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Recipe;

namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>A limit break stage of a unit, the look (variation) it gives and what reaching it costs.</summary>
    public class UnitUncapEntity
    {
        public long UnitId { get; set; }
        public int UncapCount { get; set; }
        public int VariationNumber { get; set; }
        public long Gold { get; set; }
        /// <summary>The items the stage takes and how many of each.</summary>
        public List<RecipeEntity.Material> MaterialList { get; set; } = new List<RecipeEntity.Material>();
    }
}

using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Recipe
{
    /// <summary>A campaign that shortens the making time of some recipes (the time is divided by DivideValue).</summary>
    public class RecipeCampaignEntity
    {
        public long Id { get; set; }
        public float DivideValue { get; set; }
        /// <summary>The recipes the campaign covers, by recipe id.</summary>
        public Dictionary<long, Detail> DetailTable { get; set; } = new Dictionary<long, Detail>();

        /// <summary>One recipe a campaign covers.</summary>
        public class Detail
        {
            public long RecipeId { get; set; }
        }
    }
}

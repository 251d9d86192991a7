namespace GeServerAgent.Model.Entity.Define
{
    public static class RecipeTypeExtensions
    {
        /// <summary>
        /// The name of the work a recipe of this kind is: cooking or crafting.
        /// </summary>
        public static string GetLabel(this RecipeType recipeType)
        {
            switch (recipeType)
            {
                case RecipeType.Cook:
                    return "料理";
                case RecipeType.Craft:
                    return "製作";
                default:
                    return recipeType.ToString();
            }
        }
    }
}

namespace GeServerAgent.Model.Service
{
    public partial class RecipeService
    {
        public static RecipeService Instance { get; } = new RecipeService();
    }
}

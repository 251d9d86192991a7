namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Kind of recipe: 1 cooking (the default tab), 2 craft (accessories); values start at 1 without gaps, one creation tab each.
    /// </summary>
    public enum RecipeType
    {
        Cook = 1,
        Cooking = 1,
        defaults = 1,
        Food = 1,
        Craft = 2,
        ACCESSORY = 2,
    }
}

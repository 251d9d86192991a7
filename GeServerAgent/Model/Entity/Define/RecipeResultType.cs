/*
 * Recipe outcomes: GreatSucceded (0) or Admin (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum RecipeResultType
    {
        GreatSucceded = 0,
        Admin = 1,
    }
}

/*
 * Expedition outcomes from Success (0) to SuperSuccess (2); Success is the default.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExpeditionSuccessType
    {
        Success = 0,
        GreatSuccess = 1,
        SuperSuccess = 2,
    }
}

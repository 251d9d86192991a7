/*
 * Marks an expedition task condition as Required (0) or Recommend (1).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExpeditionTaskConditionCategory
    {
        Required = 0,
        Recommend = 1,
    }
}

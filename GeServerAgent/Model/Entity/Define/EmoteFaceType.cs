/*
 * Has a single face value, Normal, equal to the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum EmoteFaceType
    {
        Normal = 0,
    }
}

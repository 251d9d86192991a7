/*
 * Stage difficulties numbered 0 to 5, with None as the default value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum StageDifficulty
    {
        None = 0,
        Normal = 1,
        Nightmare = 2,
        Marason = 3,
        Hell = 4,
        Hard = 5,
    }
}

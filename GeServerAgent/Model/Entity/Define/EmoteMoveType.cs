/*
 * Has no named members, so a default instance holds the unnamed value 0.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum EmoteMoveType
    {
    }
}

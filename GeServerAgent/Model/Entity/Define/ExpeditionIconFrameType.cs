/*
 * Frames for an expedition icon: Normal (0), Trigger (1) or Important (2).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ExpeditionIconFrameType
    {
        Normal = 0,
        Trigger = 1,
        Important = 2,
    }
}

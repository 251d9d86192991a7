/*
 * Placement of a resource: Bottom (0), Top (1) or Center (2).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum ResourcePositionType
    {
        Bottom = 0,
        Top = 1,
        Center = 2,
    }
}

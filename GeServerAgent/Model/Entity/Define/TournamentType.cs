/*
 * Tournament kinds: CentiMeter (0), Point (1) or Count (2).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum TournamentType
    {
        CentiMeter = 0,
        Point = 1,
        Count = 2,
    }
}

/*
 * Exposes the integer squad number that a battle medal focus refers to.
 */
namespace Gemini.Scenario
{
    public interface IFocusBattleMedal
    {
        int SquadNumber { get; }
    }
}

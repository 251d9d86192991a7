/*
 * Maps a long unit ID to a path string through one method.
 */
namespace Gemini.Scenario
{
    public interface IFullVoice
    {
        string GetPathWithSequenceNumber(long unitID);
    }
}

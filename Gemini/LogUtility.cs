using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Writes the game's messages to the engine's log.
    /// </summary>
    public static class LogUtility
    {
        public static void PrintError(string message)
        {
            Debug.LogError(message);
        }
    }
}

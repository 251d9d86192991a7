using System;
using System.Globalization;

namespace GeServerAgent.Core
{
    /// <summary>
    /// The server's clock as the client keeps it: set from each answer's "server_time"
    /// ("yyyy-MM-dd HH:mm:ss", the server's own time), then carried forward by the game's frames
    /// (Tick) or by the device clock (CatchUpWithLocalClock).
    /// </summary>
    public static class ServerClock
    {
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        static DateTime _serverTime = DateTime.Now;
        static DateTime _receivedAtLocal = DateTime.UtcNow;
        static double _elapsedSeconds;

        public static DateTime Now => _serverTime.AddSeconds(_elapsedSeconds);

        public static void Set(string serverTime)
        {
            _serverTime = DateTime.ParseExact(serverTime, TimeFormat, CultureInfo.InvariantCulture);
            _receivedAtLocal = DateTime.UtcNow;
            _elapsedSeconds = 0;
        }

        public static void Tick(float deltaSeconds)
        {
            _elapsedSeconds += deltaSeconds;
        }

        /// <summary>Counts the time since the last answer by the device clock instead of by frames.</summary>
        public static void CatchUpWithLocalClock()
        {
            _elapsedSeconds = (DateTime.UtcNow - _receivedAtLocal).TotalSeconds;
        }
    }
}

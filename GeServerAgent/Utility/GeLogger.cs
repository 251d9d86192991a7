using System;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// The library's log. The game hands in where each level goes (LogInjector); until then
    /// messages go to the console.
    /// </summary>
    public static class GeLogger
    {
        /// <summary>When set, Debug messages are dropped before they reach DebugImplement.</summary>
        public static bool NoDebugLog { get; set; }

        public static Action<string> DebugImplement { get; set; } = value => Console.WriteLine(value);

        public static Action<string> WarningLogImplement { get; set; } = value => Console.WriteLine("Warning: " + value);

        public static Action<string> ErrorLogImplement { get; set; } = value => Console.Error.WriteLine("Error: " + value);

        public static void Debug(object message)
        {
            if (NoDebugLog)
            {
                return;
            }
            DebugImplement?.Invoke(message?.ToString());
        }

        public static void Warning(object message)
        {
            WarningLogImplement?.Invoke(message?.ToString());
        }

        public static void Error(object message)
        {
            ErrorLogImplement?.Invoke(message?.ToString());
        }
    }
}

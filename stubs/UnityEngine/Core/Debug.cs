// Stand-in for Unity's UnityEngine.Debug: log lines go to the console (and to Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => unityLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => unityLogger.LogException(exception, context);

    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public partial interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public partial interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
    }

    /// <summary>Writes to the console: the default log handler of the stand-in.</summary>
    sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            // The stack trace passed on is empty, so logMessageReceived gets none for these lines.
            // Unity by default fills in the script stack trace for them.
            Write(logType, text, "");
        }

        public void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        static void Write(LogType type, string text, string stackTrace)
        {
            string prefix = type switch
            {
                LogType.Warning => "[Warning] ",
                LogType.Error => "[Error] ",
                LogType.Assert => "[Assert] ",
                LogType.Exception => "[Exception] ",
                _ => "",
            };
            if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(prefix + text);
            else Console.Error.WriteLine(prefix + text + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }

    public partial class Logger : ILogger
    {
        public Logger() : this(new ConsoleLogHandler()) { }

        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        /// <summary>
        /// Set to Exception, this filter lets every type through IsLogTypeAllowed here. Unity's
        /// Logger then passes only exceptions.
        /// </summary>
        public LogType filterLogType { get; set; } = LogType.Log;

        /// <summary>Whether a line of this type passes the filter (Unity's order: Exception is always shown).</summary>
        public bool IsLogTypeAllowed(LogType logType) =>
            logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);

        static string Text(object message) => message == null ? "Null" : message is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : message.ToString();

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Text(message));
        }

        public void Log(LogType logType, object message, Object context)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", Text(message));
        }

        public void Log(object message) => Log(LogType.Log, message);

        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + Text(message));

        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + Text(message));

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args);
        }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled) logHandler.LogException(exception, context);
        }
    }
}

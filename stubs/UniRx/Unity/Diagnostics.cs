// Replacement for UniRx.Diagnostics: named loggers whose entries go to one observable stream, and
// a subscriber that writes entries to Unity's Debug log.
using System;
using UnityEngine;

namespace UniRx.Diagnostics
{
    public struct LogEntry
    {
        public string LoggerName { get; }
        public LogType LogType { get; }
        public string Message { get; }
        public DateTime Timestamp { get; }
        public UnityEngine.Object Context { get; }
        public Exception Exception { get; }
        public string StackTrace { get; }
        public object State { get; }

        public LogEntry(string loggerName, LogType logType, DateTime timestamp, string message, UnityEngine.Object context = null, Exception exception = null, string stackTrace = null, object state = null)
        {
            LoggerName = loggerName;
            LogType = logType;
            Timestamp = timestamp;
            Message = message;
            Context = context;
            Exception = exception;
            StackTrace = stackTrace;
            State = state;
        }

        public override string ToString() => (Exception != null ? Exception.ToString() : Message) + (Context != null ? " " + Context : "");
    }

    /// <summary>Every logger's entries, as they are written.</summary>
    public static class ObservableLogger
    {
        static readonly Subject<LogEntry> logPublisher = new Subject<LogEntry>();

        public static IObservable<LogEntry> Listener => logPublisher;

        internal static void Publish(LogEntry entry) => logPublisher.OnNext(entry);
    }

    public class Logger
    {
        public string Name { get; }

        public Logger(string loggerName)
        {
            Name = loggerName;
        }

        void Write(LogType type, string message, Exception exception = null)
        {
            ObservableLogger.Publish(new LogEntry(Name, type, DateTime.Now, message, exception: exception));
        }

        /// <summary>
        /// None of these methods takes a context object, so every entry from this logger has a null
        /// Context. UniRx's Logger methods accept a context, and it also has Debug, Warning and Raw
        /// methods.
        /// </summary>
        public void Log(object message) => Write(LogType.Log, message?.ToString());
        public void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public void Error(object message) => Write(LogType.Error, message?.ToString());
        public void ErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public void Exception(Exception exception) => Write(LogType.Exception, exception?.Message, exception);
    }

    public static class LogEntryExtensions
    {
        public static IDisposable LogToUnityDebug(this IObservable<LogEntry> source)
        {
            return source.Subscribe(x =>
            {
                switch (x.LogType)
                {
                    case LogType.Error:
                    case LogType.Assert:
                        Debug.LogError(x.Message, x.Context);
                        break;
                    case LogType.Exception:
                        Debug.LogException(x.Exception, x.Context);
                        break;
                    case LogType.Warning:
                        Debug.LogWarning(x.Message, x.Context);
                        break;
                    default:
                        Debug.Log(x.Message, x.Context);
                        break;
                }
            });
        }
    }
}

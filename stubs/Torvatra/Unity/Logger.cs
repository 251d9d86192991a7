// Stand-in for the platform SDK's own log: the SDK's messages go to one named logger, and
// SdkPlugin hands its stream on to Unity's log.
using System;
using UniRx;
using UniRx.Diagnostics;

namespace TORVATRA.Unity
{
	internal static class Logger
	{
		const string Name = "TORVATRA SDK";
		static readonly UniRx.Diagnostics.Logger _logger = new UniRx.Diagnostics.Logger(Name);

		internal static IObservable<LogEntry> logStream
		{
			get { return ObservableLogger.Listener.Where(x => x.LoggerName == Name); }
		}

		internal static void Log(string message)
		{
			_logger.Log(message);
		}
	}
}

// Stand-in for the platform SDK's own log: the SDK's messages go to one named logger, and
// SdkPlugin hands its stream on to Unity's log. It sits in the SDK's root namespace, which SdkPlugin
// sees and the game's files (which import UniRx.Diagnostics.Logger) do not.
using System;
using UniRx;
using UniRx.Diagnostics;

namespace TORVATRA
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

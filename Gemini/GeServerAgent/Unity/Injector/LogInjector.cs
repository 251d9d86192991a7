using GeServerAgent.Utility;

namespace GeServerAgent.Unity.Injector
{
    public static class LogInjector
    {
        private const string _logDirectoryPath = "/var/log/ge";
        private const string _logFileName = "debug.log";
        private static bool _injected;
        private static string _logPath = _logDirectoryPath + "/" + _logFileName;

        public static void Inject()
        {
            // Only the first call changes logger state. Later calls return without touching it.
            if (_injected)
            {
                return;
            }

            _injected = true;

            // Debug output is switched off in the library itself. The handlers below then discard
            // warnings and errors as well.
            GeLogger.NoDebugLog = true;

            // ログ出したので使わない。Unity無効化してるから実際はUnityのログは作られない
            GeLogger.DebugImplement = value =>
            {
            };

            // ログ出したので使わない。Unity無効化してるから実際はUnityのログは作られない
            GeLogger.WarningLogImplement = value =>
            {
            };

            // ログ出したので使わない。Unity無効化してるから実際はUnityのログは作られない
            GeLogger.ErrorLogImplement = value =>
            {
            };

            // ログ自体を停止しているけどそれも停止。Unity無効化してるから実際はUnityのログは作られない
            UnityEngine.Debug.unityLogger.logEnabled = false;
        }

        private static bool LogDirectoryDenied = false;

        private static void WriteLog(string value, bool retry = false)
        {
        }
    }
}

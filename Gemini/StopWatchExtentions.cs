/*
 * Stops a stopwatch and logs a Unity warning with the elapsed time only when it took longer than
 * SlowMilliseconds. The Debug alias picks Unity's Debug over System.Diagnostics.Debug.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Gemini
{
    public static class StopWatchExtentions
    {
        /// <summary>
        /// これより長くかかった処理を遅いとみなす（ミリ秒）
        /// </summary>
        public const long SlowMilliseconds = 100;

        /// <summary>
        /// 計測を止め、遅かった場合はかかった時間をログに出す
        /// </summary>
        public static void StopAndReportWhenSlow(this Stopwatch stopwatch, string message)
        {
            stopwatch.Stop();
            // The test is strictly greater, so exactly 100 ms is not reported.
            if (stopwatch.ElapsedMilliseconds > SlowMilliseconds)
            {
                Debug.LogWarning($"slow: {message} ({stopwatch.ElapsedMilliseconds} ms)");
            }
        }
    }
}

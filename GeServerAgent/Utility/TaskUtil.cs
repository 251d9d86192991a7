using System;
using System.Threading.Tasks;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// Waiting helpers. The game hands in how a delay is awaited (TaskInjector: on its own frame
    /// loop); until then Task.Delay is used.
    /// </summary>
    public static class TaskUtil
    {
        public static Func<TimeSpan, Task> DelayImpl { get; set; } = dueTime => dueTime > TimeSpan.Zero ? Task.Delay(dueTime) : Task.CompletedTask;

        public static Task Delay(int milliseconds)
        {
            return DelayImpl(TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>
        /// Checks the condition every intervalMilliseconds until it holds. After timeoutMilliseconds
        /// (0: never) it gives up with a TimeoutException naming what was awaited.
        /// </summary>
        public static async Task WaitUntil(string name, Func<bool> condition, int timeoutMilliseconds = 0, int intervalMilliseconds = 16)
        {
            var startedAt = DateTime.UtcNow;
            while (!condition())
            {
                if (timeoutMilliseconds > 0 && (DateTime.UtcNow - startedAt).TotalMilliseconds >= timeoutMilliseconds)
                {
                    throw new TimeoutException("TaskUtil.WaitUntil timed out: " + name);
                }
                await Delay(intervalMilliseconds);
            }
        }

        /// <summary>
        /// Starts the work without awaiting it; a failure is logged instead of being lost.
        /// </summary>
        public static async void RunAndForget(Func<Task> work)
        {
            try
            {
                await work();
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
            }
        }
    }
}

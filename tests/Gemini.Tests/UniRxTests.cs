using System.Collections;
using System.Collections.Generic;
using System.Threading;
using GeServerAgent.Unity.Injector;
using GeServerAgent.Utility;
using Gemini;
using UnityEngine;
using Xunit;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class UniRxTests
    {
        [Fact]
        public void SequentialStreamRunsQueuedCoroutinesOneAfterAnother()
        {
            var log = new List<string>();
            IEnumerator Step(string name, int frames)
            {
                log.Add(name + " start");
                for (int i = 0; i < frames; i++) yield return null;
                log.Add(name + " end");
            }
            var stream = new SequentialStream();
            stream.Add(() => Step("a", 2));
            stream.Add(() => Step("b", 1));

            stream.Run();
            // Ten frames are more than enough for the three yields that a and b need together.
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame();

            Assert.Equal(new[] { "a start", "a end", "b start", "b end" }, log);
            Assert.False(stream.IsRunning);
        }

        [Fact]
        public void InjectedTaskDelayWaitsForGameTimeOnTheFrameLoop()
        {
            TaskInjector.Inject();
            var previous = SynchronizationContext.Current;
            // Delay is created under the frame loop's context so its timing follows RunFrame; the
            // finally restores the caller's context for later tests.
            SynchronizationContext.SetSynchronizationContext(EngineLoop.SynchronizationContext);
            System.Threading.Tasks.Task delay;
            try { delay = TaskUtil.Delay(100); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }

            EngineLoop.RunFrame(0.05f);
            EngineLoop.RunFrame(0.03f);
            // 0.05 + 0.03 = 0.08 s of game time, which is still short of the 100 given to Delay.
            Assert.False(delay.IsCompleted);
            EngineLoop.RunFrame(0.03f);
            EngineLoop.RunFrame(0.01f);
            // After 0.12 s in total the delay has elapsed and the task has completed.
            Assert.True(delay.IsCompleted);
        }
    }
}

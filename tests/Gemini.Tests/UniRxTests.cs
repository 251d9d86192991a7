using System.Collections;
using System.Collections.Generic;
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
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame();

            Assert.Equal(new[] { "a start", "a end", "b start", "b end" }, log);
            Assert.False(stream.IsRunning);
        }
    }
}

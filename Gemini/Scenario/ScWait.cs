/*
 * Pauses the scenario for waitTime milliseconds of scenario time. The default OnStart moves to
 * Running, and the first OnExecute starts a wait coroutine. That coroutine advances to Finished,
 * where OnFinish stops the subscription and moves to Next.
 */
using Gemini.ScenarioEditor;
using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "ProgressControl",
        DisplayName = "Wait Time Setting",
        SimpleDescription = "指定した時間、待機させる設定")]
    public class ScWait : ScenarioCommand
    {
        [SerializeField, Tooltip("待機時間")]
        float waitTime;
        IDisposable stream = null;

        public ScWait() { }

        public ScWait(float inWaitTime)
        {
            waitTime = inWaitTime;
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // For example, 1500 becomes 1.5 seconds.
            var waitSeconds = waitTime / 1000.0f;

            // OnExecute runs on every Update while Running, so this check starts the coroutine
            // only once.
            if (stream == null)
            {
                stream =
                Observable.FromCoroutine(_ => WaitCoroutine(waitSeconds, model), false)
                    .Subscribe(_ =>
                    { });
            }
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            ToNextState();
        }

        IEnumerator WaitCoroutine(float time, ScenarioMainModel model)
        {
            float timer = 0;
            while (timer < time)
            {
                if (this == null)
                {
                    yield break;
                }

                if (model == null)
                {
                    yield break;
                }

                // Each pass yields a frame before checking skip, so skip ends the wait one frame
                // later. A time of zero or less never enters the loop and advances at once.
                yield return null;

                if (model.IsSkip)
                {
                    break;
                }
                timer += TimeNode.Scenario.Delta;
            }
            ToNextState();
        }
    }
}

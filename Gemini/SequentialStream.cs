/*
 * Runs queued observables one after another. Each Run call queues its argument, then starts the
 * head only when nothing is running. The head stays at index 0 until it emits; its OnNext handler
 * then removes it and subscribes the next. Coroutines are wrapped by Observable.FromCoroutine with
 * publishEveryYield false, so they emit once when they finish. The GameObject, Component and
 * CompositeDisposable overloads tie every subscription in the chain to that owner through AddTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using UniRx;
using UnityEngine;

namespace Gemini
{
    public class SequentialStream
    {
        /// <summary>
        /// Subscription to the observable at the head of nexts; null when idle.
        /// </summary>
        private IDisposable stream;
        private List<IObservable<Unit>> nexts = new List<IObservable<Unit>>();
        
        public int WaitingCount => nexts.Count;
        public bool IsRunning => stream != null;

        public void Add(IObservable<Unit> next)
        {
            nexts.Add(next);
        }
        public void Add(Func<IEnumerator> coroutine)
        {
            nexts.Add(Observable.FromCoroutine(coroutine, false));
        }
        public void Add(Func<CancellationToken, IEnumerator> coroutine)
        {
            nexts.Add(Observable.FromCoroutine(coroutine, false));
        }

        public void Stop()
        {
            // The queue is emptied as well, so a later Run starts only what is added after this.
            nexts.Clear();
            if (IsRunning)
            {
                stream.Dispose();
                stream = null;
            }
        }
        
        public void Run()
        {
            // A Run while running does nothing, so queued items wait until the chain reaches them.
            if (IsRunning == false)
            {
                RunFirst();
            }
        }
        public void Run(GameObject x)
        {
            if (IsRunning == false)
            {
                RunFirst(x);
            }
        }
        public void Run(Component x)
        {
            if (IsRunning == false)
            {
                RunFirst(x);
            }
        }
        public void Run(CompositeDisposable x)
        {
            if (IsRunning == false)
            {
                RunFirst(x);
            }
        }

        public void Run(IObservable<Unit> next)
        {
            Add(next);
            Run();
        }
        public void Run(Func<IEnumerator> coroutine)
        {
            Add(coroutine);
            Run();
        }
        public void Run(Func<CancellationToken, IEnumerator> coroutine)
        {
            Add(coroutine);
            Run();
        }
        
        public void Run(IObservable<Unit> next, Component x)
        {
            Add(next);
            Run(x);
        }
        public void Run(Func<IEnumerator> coroutine, Component x)
        {
            Add(coroutine);
            Run(x);
        }
        public void Run(Func<CancellationToken, IEnumerator> coroutine, Component x)
        {
            Add(coroutine);
            Run(x);
        }
        
        public void Run(IObservable<Unit> next, CompositeDisposable x)
        {
            Add(next);
            Run(x);
        }
        public void Run(Func<IEnumerator> coroutine, CompositeDisposable x)
        {
            Add(coroutine);
            Run(x);
        }
        public void Run(Func<CancellationToken, IEnumerator> coroutine, CompositeDisposable x)
        {
            Add(coroutine);
            Run(x);
        }

        private void RunFirst()
        {
            // The queue advances on each OnNext of the head, not on completion, so a source that
            // emits several values advances it several times. When the last item emits, RunFirst
            // sees an empty queue and sets stream to null, which ends IsRunning.
            stream = nexts.Count > 0 ? nexts.First().Subscribe(_ =>
            {
                if (nexts.Count > 0)
                {
                    nexts.RemoveAt(0);
                    RunFirst();
                }
            }) : null;
        }
        private void RunFirst(GameObject x)
        {
            stream = nexts.Count > 0 ? nexts.First().Subscribe(_ =>
            {
                if (nexts.Count > 0)
                {
                    nexts.RemoveAt(0);
                    // Passes the same owner on, so later items are bound to it too.
                    RunFirst(x);
                }
            }).AddTo(x) : null;
        }
        private void RunFirst(Component x)
        {
            stream = nexts.Count > 0 ? nexts.First().Subscribe(_ =>
            {
                if (nexts.Count > 0)
                {
                    nexts.RemoveAt(0);
                    RunFirst(x);
                }
            }).AddTo(x) : null;
        }
        private void RunFirst(CompositeDisposable x)
        {
            stream = nexts.Count > 0 ? nexts.First().Subscribe(_ =>
            {
                if (nexts.Count > 0)
                {
                    nexts.RemoveAt(0);
                    RunFirst(x);
                }
            }).AddTo(x) : null;
        }
    }
}

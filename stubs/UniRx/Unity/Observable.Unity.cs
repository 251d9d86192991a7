// Replacement for UniRx's coroutine bridges: Observable.FromCoroutine runs a Unity coroutine (with
// Unity's yield instructions) on the dispatcher; StartAsCoroutine and awaiting a coroutine or yield
// instruction go the other way.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        /// <summary>Runs the coroutine on the dispatcher; emits once when it ends (or at each yield).</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return FromCoroutine(_ => coroutine(), publishEveryYield);
        }

        public static IObservable<Unit> FromCoroutine(Func<CancellationToken, IEnumerator> coroutine, bool publishEveryYield = false)
        {
            return Rx.Create<Unit>(observer =>
            {
                var cancel = new CancellationTokenSource();
                var running = MainThreadDispatcher.StartCoroutine(RunCoroutine(coroutine(cancel.Token), observer, publishEveryYield, cancel.Token));
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    if (cancel.IsCancellationRequested) return;
                    cancel.Cancel();
                    MainThreadDispatcher.StopCoroutine(running);
                });
            });
        }

        static IEnumerator RunCoroutine(IEnumerator routine, IObserver<Unit> observer, bool publishEveryYield, CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                bool hasNext;
                try { hasNext = routine.MoveNext(); }
                catch (Exception e)
                {
                    observer.OnError(e);
                    yield break;
                }
                if (!hasNext) break;
                if (publishEveryYield) observer.OnNext(Unit.Default);
                yield return routine.Current;
            }
            if (cancel.IsCancellationRequested) yield break;
            if (!publishEveryYield) observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>Runs the selected coroutine for each value; emits once as each one ends.</summary>
        public static IObservable<Unit> SelectMany<T>(this IObservable<T> source, Func<T, IEnumerator> selector)
        {
            return source.SelectMany(x => FromCoroutine(() => selector(x)));
        }

        /// <summary>Runs the observable to its end as a coroutine that another coroutine can yield on.</summary>
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source)
        {
            return MainThreadDispatcher.StartCoroutine(source.ToYieldInstruction(false));
        }

        public static TaskAwaiter GetAwaiter(this Coroutine coroutine) => Await(coroutine).GetAwaiter();
        public static TaskAwaiter GetAwaiter(this YieldInstruction instruction) => Await(instruction).GetAwaiter();
        public static TaskAwaiter GetAwaiter(this CustomYieldInstruction instruction) => Await(instruction).GetAwaiter();

        /// <summary>Lets the dispatcher wait on the instruction as a coroutine would; the task ends when it has.</summary>
        static Task Await(object instruction)
        {
            var done = new TaskCompletionSource<bool>();
            MainThreadDispatcher.StartCoroutine(WaitFor(instruction, done));
            return done.Task;
        }

        static IEnumerator WaitFor(object instruction, TaskCompletionSource<bool> done)
        {
            yield return instruction;
            done.TrySetResult(true);
        }
    }
}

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

        /// <summary>Runs the coroutine for each value; emits once as each run ends.</summary>
        public static IObservable<Unit> SelectMany<T>(this IObservable<T> source, IEnumerator coroutine, bool publishEveryYield = false)
        {
            return source.SelectMany(_ => FromCoroutine(() => coroutine, publishEveryYield));
        }

        /// <summary>Runs the coroutine on the dispatcher when subscribed; emits once when it ends (or at each yield).</summary>
        public static IObservable<Unit> ToObservable(this IEnumerator coroutine, bool publishEveryYield = false)
        {
            return FromCoroutine(() => coroutine, publishEveryYield);
        }

        /// <summary>Starts the coroutine at once; the instruction lets a caller wait (yield or await) until it ends.</summary>
        public static ObservableYieldInstruction<Unit> ToYieldInstruction(this IEnumerator coroutine)
        {
            return coroutine.ToObservable().ToYieldInstruction();
        }

        /// <summary>Resubscribes each time the source ends, until the component's GameObject is destroyed.</summary>
        public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, Component target)
        {
            return target == null ? Empty<T>() : source.RepeatUntilDestroy(target.gameObject);
        }

        public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, GameObject target)
        {
            if (target == null) return Empty<T>();
            return Rx.Create<T>(observer =>
            {
                var subscription = Rx.Repeat(source).Subscribe(observer);
                ObservableTriggerExtensions.GetOrAdd<UniRx.Triggers.ObservableDestroyTrigger>(target).AddDisposableOnDestroy(Disposable.Create(() =>
                {
                    subscription.Dispose();
                    observer.OnCompleted();
                }));
                return subscription;
            });
        }

        /// <summary>Runs the observable to its end as a coroutine that another coroutine can yield on.</summary>
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source)
        {
            return MainThreadDispatcher.StartCoroutine(source.ToYieldInstruction(false));
        }

        public static TaskAwaiter GetAwaiter(this Coroutine coroutine) => Await(coroutine).GetAwaiter();
        /// <summary>Starts the coroutine on the dispatcher; the awaiter completes when it ends.</summary>
        public static TaskAwaiter GetAwaiter(this IEnumerator coroutine) => Await(coroutine).GetAwaiter();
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

// Replacement for UniRx's Observable: the factories and operators the game chains, handed on to
// System.Reactive; time is kept by Scheduler.MainThread and frames are counted by the engine loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ImmediateScheduler = System.Reactive.Concurrency.ImmediateScheduler;
using System.Threading;
using System.Threading.Tasks;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- factories ----

        public static IObservable<T> Return<T>(T value) => Rx.Return(value, ImmediateScheduler.Instance);
        public static IObservable<Unit> ReturnUnit() => Return(Unit.Default);
        public static IObservable<T> Empty<T>() => Rx.Empty<T>(ImmediateScheduler.Instance);
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) => Rx.Defer(observableFactory);

        /// <summary>
        /// The cast accepts only a SchedulerHandle, and Scheduler.ThreadPool is the only one this
        /// stub makes public, so any other IScheduler throws InvalidCastException, whereas UniRx's
        /// Start takes any scheduler.
        /// </summary>
        public static IObservable<Unit> Start(Action action, IScheduler scheduler) => Rx.Start(action, ((SchedulerHandle)scheduler).Rx).Select(_ => Unit.Default);

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, Scheduler.MainThreadRx);
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) => Rx.Timer(dueTime, period, Scheduler.MainThreadRx);
        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, Scheduler.MainThreadRx);

        /// <summary>Emits the frame count since subscription once a frame, from the next frame on.</summary>
        public static IObservable<long> EveryUpdate() => IntervalFrame(1);

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            return TimerFrame(1, frameCountType).Select(_ => Unit.Default);
        }

        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return TimerFrame(intervalFrameCount, intervalFrameCount, frameCountType);
        }

        /// <summary>
        /// FrameLoop.Add puts every FrameCountType but EndOfFrame on its update list, so
        /// FixedUpdate here and in the other frame counters counts update frames, unlike UniRx,
        /// which counts fixed-update ticks for it.
        /// </summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(observer =>
            {
                var frames = 0;
                var cancel = new System.Reactive.Disposables.BooleanDisposable();
                FrameLoop.Add(frameCountType, () =>
                {
                    if (cancel.IsDisposed) return false;
                    if (++frames < dueTimeFrameCount) return true;
                    observer.OnNext(0);
                    observer.OnCompleted();
                    return false;
                });
                return cancel;
            });
        }

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, int periodFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(observer =>
            {
                var frames = 0;
                var wait = Math.Max(1, dueTimeFrameCount);
                long count = 0;
                var cancel = new System.Reactive.Disposables.BooleanDisposable();
                FrameLoop.Add(frameCountType, () =>
                {
                    if (cancel.IsDisposed) return false;
                    if (++frames < wait) return true;
                    frames = 0;
                    wait = Math.Max(1, periodFrameCount);
                    observer.OnNext(count++);
                    return !cancel.IsDisposed;
                });
                return cancel;
            });
        }

        /// <summary>Runs a coroutine that yields null to wait a frame; emits once when it ends.</summary>
        public static IObservable<Unit> FromMicroCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false, FrameCountType frameCountType = FrameCountType.Update)
        {
            return FromMicroCoroutine(_ => coroutine(), publishEveryYield, frameCountType);
        }

        public static IObservable<Unit> FromMicroCoroutine(Func<CancellationToken, IEnumerator> coroutine, bool publishEveryYield = false, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<Unit>(observer =>
            {
                var cancel = new CancellationTokenSource();
                var run = FrameLoop.StartMicroCoroutine(coroutine(cancel.Token),
                    publishEveryYield ? () => observer.OnNext(Unit.Default) : (Action)null,
                    () => { if (!publishEveryYield) observer.OnNext(Unit.Default); observer.OnCompleted(); },
                    observer.OnError);
                return System.Reactive.Disposables.Disposable.Create(() => { run.Dispose(); cancel.Cancel(); });
            });
        }

        /// <summary>Emits each value the coroutine yields; a null yield waits for the next frame.</summary>
        public static IObservable<T> FromCoroutineValue<T>(Func<IEnumerator> coroutine, bool nullAsNextUpdate = true)
        {
            return Rx.Create<T>(observer =>
            {
                var routine = coroutine();
                var cancel = new System.Reactive.Disposables.BooleanDisposable();
                Func<bool> step = () =>
                {
                    try
                    {
                        while (!cancel.IsDisposed && routine.MoveNext())
                        {
                            var current = routine.Current;
                            if (current == null) { if (nullAsNextUpdate) return true; }
                            else observer.OnNext((T)current);
                        }
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return false;
                    }
                    if (!cancel.IsDisposed) observer.OnCompleted();
                    return false;
                };
                if (step()) FrameLoop.Add(FrameCountType.Update, step);
                return cancel;
            });
        }

        /// <summary>Waits for every source to end, then emits each one's last value (default if it had none).</summary>
        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources) => WhenAll((IEnumerable<IObservable<T>>)sources);

        public static IObservable<T[]> WhenAll<T>(this IEnumerable<IObservable<T>> sources)
        {
            var list = sources.ToArray();
            return Rx.Create<T[]>(observer =>
            {
                var values = new T[list.Length];
                var remaining = list.Length;
                var gate = new object();
                if (remaining == 0)
                {
                    observer.OnNext(values);
                    observer.OnCompleted();
                    return System.Reactive.Disposables.Disposable.Empty;
                }
                var subscriptions = new System.Reactive.Disposables.CompositeDisposable();
                for (var i = 0; i < list.Length; i++)
                {
                    var index = i;
                    subscriptions.Add(list[i].Subscribe(
                        x => { lock (gate) values[index] = x; },
                        observer.OnError,
                        () =>
                        {
                            bool done;
                            lock (gate) done = --remaining == 0;
                            if (done)
                            {
                                observer.OnNext(values);
                                observer.OnCompleted();
                            }
                        }));
                }
                return subscriptions;
            });
        }

        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources) => WhenAll((IEnumerable<IObservable<Unit>>)sources);
        public static IObservable<Unit> WhenAll(this IEnumerable<IObservable<Unit>> sources) => WhenAll<Unit>(sources).Select(_ => Unit.Default);


        // ---- operators ----

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other) => Rx.SelectMany(source, other);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<TR> SelectMany<T, TC, TR>(this IObservable<T> source, Func<T, IObservable<TC>> collectionSelector, Func<T, TC, TR> resultSelector) => Rx.SelectMany(source, collectionSelector, resultSelector);
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Rx.AsObservable(source);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => Rx.Do(source, onNext, onError);

        /// <summary>Calls the action when the subscription is disposed before the source has ended.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Rx.Create<T>(observer =>
            {
                var ended = false;
                var subscription = source.Subscribe(observer.OnNext,
                    e => { ended = true; observer.OnError(e); },
                    () => { ended = true; observer.OnCompleted(); });
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    subscription.Dispose();
                    if (!ended) onCancel();
                });
            });
        }

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => Rx.Finally(source, finallyAction);

        // UniRx's element operators are not blocking: they give an observable of the one element.
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds) => Rx.Concat(new[] { first }.Concat(seconds));
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => Rx.StartWith(source, ImmediateScheduler.Instance, value);
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count, int skip) => Rx.Buffer(source, count, skip);
        public static IObservable<TR> CombineLatest<T, TO, TR>(this IObservable<T> left, IObservable<TO> right, Func<T, TO, TR> selector) => Rx.CombineLatest(left, right, selector);
        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, Func<T1, T2, T3, TR> selector) => Rx.CombineLatest(source1, source2, source3, selector);

        // ---- errors ----

        /// <summary>Hands an error of the given kind to the action and ends the sequence quietly.</summary>
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
            => Rx.Catch(source, (TException e) => { errorAction(e); return Empty<T>(); });

        /// <summary>On an error of the given kind, calls the action and subscribes again, up to retryCount times.</summary>
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, int retryCount) where TException : Exception
        {
            return Rx.Defer(() =>
            {
                var count = 0;
                IObservable<T> self = null;
                self = Rx.Catch(source, (TException e) =>
                {
                    onError(e);
                    return ++count <= retryCount ? self : Rx.Throw<T>(e);
                });
                return self;
            });
        }

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Timeout(source, dueTime, Scheduler.MainThreadRx);

        // ---- time and frames ----

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => Rx.ObserveOn(source, Scheduler.MainThreadRx);
        /// <summary>
        /// Like Start, this casts the scheduler to this stub's SchedulerHandle, so any other
        /// IScheduler throws InvalidCastException, unlike UniRx.
        /// </summary>
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.SubscribeOn(source, ((SchedulerHandle)scheduler).Rx);

        /// <summary>Lets a value through, then drops those that come within the given time after it.</summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Create<T>(observer =>
            {
                DateTimeOffset? open = null;
                return source.Subscribe(x =>
                {
                    var now = Scheduler.MainThreadRx.Now;
                    if (open.HasValue && now < open.Value) return;
                    open = now + dueTime;
                    observer.OnNext(x);
                }, observer.OnError, observer.OnCompleted);
            });
        }

        /// <summary>The same as the extension ObservableExtensions.Delay, for callers that name this class.</summary>
        public static IObservable<T> Delay<T>(IObservable<T> source, TimeSpan dueTime) => ObservableExtensions.Delay(source, dueTime);

        /// <summary>Hands on each value and the end the given number of frames later.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(observer =>
            {
                var cancel = new System.Reactive.Disposables.BooleanDisposable();
                Action<Action> later = action =>
                {
                    // A negative frameCount is handled here like zero and runs at once, whereas
                    // UniRx's DelayFrame throws ArgumentOutOfRangeException for it.
                    if (frameCount <= 0) { action(); return; }
                    var frames = 0;
                    FrameLoop.Add(frameCountType, () =>
                    {
                        if (cancel.IsDisposed) return false;
                        if (++frames < frameCount) return true;
                        action();
                        return false;
                    });
                };
                var subscription = source.Subscribe(x => later(() => observer.OnNext(x)), observer.OnError, () => later(observer.OnCompleted));
                return System.Reactive.Disposables.StableCompositeDisposable.Create(cancel, subscription);
            });
        }

        // ---- leaving the observable world ----

        public static Task<T> ToTask<T>(this IObservable<T> source, CancellationToken cancellationToken) => System.Reactive.Threading.Tasks.TaskObservableExtensions.ToTask(source, cancellationToken);

        /// <summary>Awaiting an observable gives its last value.</summary>
        public static ObservableAwaiter<T> GetAwaiter<T>(this IObservable<T> source) => new ObservableAwaiter<T>(Rx.GetAwaiter(source));

        /// <summary>Subscribes at once and lets a coroutine wait (yield return) until the source ends.</summary>
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source) => new ObservableYieldInstruction<T>(source, true);
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError) => new ObservableYieldInstruction<T>(source, throwOnError);
        /// <summary>As ToYieldInstruction; cancelling the token stops the wait and unsubscribes.</summary>
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, CancellationToken cancel) => new ObservableYieldInstruction<T>(source, true, cancel);
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => source.Subscribe(_ => { });
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => System.ObservableExtensions.Subscribe(source, onNext, onError);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) => System.ObservableExtensions.Subscribe(source, onNext, onCompleted);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) => System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);

        /// <summary>Hands on each value and the end after the given time, measured on the engine's clock.</summary>
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Create<T>(observer =>
            {
                var pending = new System.Reactive.Disposables.CompositeDisposable();
                Action<Action> later = action => pending.Add(System.Reactive.Concurrency.Scheduler.Schedule(Scheduler.MainThreadRx, dueTime, action));
                pending.Add(source.Subscribe(x => later(() => observer.OnNext(x)), observer.OnError, () => later(observer.OnCompleted)));
                return pending;
            });
        }
    }

    /// <summary>Awaits the end of an observable; the result is its last value.</summary>
    public readonly struct ObservableAwaiter<T> : System.Runtime.CompilerServices.INotifyCompletion
    {
        readonly System.Reactive.Subjects.AsyncSubject<T> subject;
        internal ObservableAwaiter(System.Reactive.Subjects.AsyncSubject<T> subject) { this.subject = subject; }
        public bool IsCompleted => subject.IsCompleted;
        public T GetResult() => subject.GetResult();
        public void OnCompleted(Action continuation) => subject.OnCompleted(continuation);
        public ObservableAwaiter<T> GetAwaiter() => this;
    }

    /// <summary>Lets a coroutine wait (yield return) until an observable ends.</summary>
    public class ObservableYieldInstruction<T> : IEnumerator, IDisposable
    {
        readonly IDisposable subscription;
        readonly bool reThrowOnError;
        bool done;

        public ObservableYieldInstruction(IObservable<T> source, bool reThrowOnError, CancellationToken cancel = default(CancellationToken))
        {
            this.reThrowOnError = reThrowOnError;
            subscription = source.Subscribe(x => { HasResult = true; Result = x; }, e => { Error = e; done = true; }, () => done = true);
            cancel.Register(() => { done = true; subscription.Dispose(); });
        }

        public bool HasResult { get; private set; }
        public T Result { get; private set; }
        public Exception Error { get; private set; }

        public object Current => null;

        public bool MoveNext()
        {
            if (!done) return true;
            if (reThrowOnError && Error != null) throw Error;
            return false;
        }

        public void Reset() { }
        public void Dispose() => subscription.Dispose();
    }
}

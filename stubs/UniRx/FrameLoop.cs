// Replacement for UniRx's frame timing (MainThreadDispatcher's update loops, FrameCountType and
// Scheduler.MainThread): per-frame work is run from the Unity stand-in's EngineLoop events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    public enum FrameCountType
    {
        Update,
        FixedUpdate,
        EndOfFrame,
    }

    /// <summary>Runs steps once a frame; a step that returns false is not run again.</summary>
    internal static class FrameLoop
    {
        sealed class Entry
        {
            public Func<bool> Step;
            public int AddedFrame;
        }

        static readonly List<Entry> update = new List<Entry>();
        static readonly List<Entry> endOfFrame = new List<Entry>();

        static FrameLoop()
        {
            EngineLoop.Updated += () => Run(update);
            EngineLoop.EndOfFrame += () => Run(endOfFrame);
        }

        /// <summary>The step first runs in the next frame (not in the frame it was added in).</summary>
        public static void Add(FrameCountType type, Func<bool> step)
        {
            var list = type == FrameCountType.EndOfFrame ? endOfFrame : update;
            lock (list) list.Add(new Entry { Step = step, AddedFrame = Time.frameCount });
        }

        static void Run(List<Entry> list)
        {
            Entry[] entries;
            lock (list) entries = list.ToArray();
            foreach (var entry in entries)
            {
                if (entry.AddedFrame >= Time.frameCount) continue;
                bool again;
                try { again = entry.Step(); }
                catch (Exception e) { again = false; UnityEngine.Debug.LogException(e); }
                if (!again) lock (list) list.Remove(entry);
            }
        }

        /// <summary>
        /// Steps a coroutine once a frame: null (or any other value) waits for the next frame, a nested
        /// IEnumerator is run to its end first. The first step runs at once, as Unity's StartCoroutine does.
        /// </summary>
        public static IDisposable StartMicroCoroutine(IEnumerator routine, Action onYield, Action onEnd, Action<Exception> onError)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            var stopped = false;
            Func<bool> step = () =>
            {
                if (stopped) return false;
                try
                {
                    while (stack.Count > 0)
                    {
                        var top = stack.Peek();
                        if (!top.MoveNext()) { stack.Pop(); continue; }
                        if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                        onYield?.Invoke();
                        return !stopped;
                    }
                }
                catch (Exception e)
                {
                    stopped = true;
                    onError(e);
                    return false;
                }
                stopped = true;
                onEnd();
                return false;
            };
            if (step()) Add(FrameCountType.Update, step);
            return System.Reactive.Disposables.Disposable.Create(() => stopped = true);
        }
    }

    /// <summary>Where scheduled work runs: the game only names the schedulers and hands them on.</summary>
    public interface IScheduler
    {
        DateTimeOffset Now { get; }
    }

    internal sealed class SchedulerHandle : IScheduler
    {
        internal readonly System.Reactive.Concurrency.IScheduler Rx;
        internal SchedulerHandle(System.Reactive.Concurrency.IScheduler rx) { Rx = rx; }
        public DateTimeOffset Now => Rx.Now;
    }

    /// <summary>
    /// Runs scheduled work from the frame loop, so that timers and ObserveOnMainThread call back on
    /// the engine's thread. Due times are measured in game time (Time.time).
    /// </summary>
    internal sealed class MainThreadScheduler : LocalScheduler
    {
        static readonly DateTimeOffset start = DateTimeOffset.UtcNow;

        public override DateTimeOffset Now => start + TimeSpan.FromSeconds(Time.timeAsDouble);

        public override IStopwatch StartStopwatch() => new GameStopwatch();

        sealed class GameStopwatch : IStopwatch
        {
            readonly double from = Time.timeAsDouble;
            public TimeSpan Elapsed => TimeSpan.FromSeconds(Time.timeAsDouble - from);
        }

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            var due = Now + dueTime;
            var cancel = new System.Reactive.Disposables.BooleanDisposable();
            var inner = new System.Reactive.Disposables.SerialDisposable();
            FrameLoop.Add(FrameCountType.Update, () =>
            {
                if (cancel.IsDisposed) return false;
                if (Now < due) return true;
                inner.Disposable = action(this, state);
                return false;
            });
            return System.Reactive.Disposables.StableCompositeDisposable.Create(cancel, inner);
        }

        public override IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }
    }

    public static class Scheduler
    {
        internal static readonly MainThreadScheduler MainThreadRx = new MainThreadScheduler();

        public static readonly IScheduler ThreadPool = new SchedulerHandle(ThreadPoolScheduler.Instance);
    }
}

// Stand-in for the Unity player's main loop: the host (stubs/Player, or a test) calls RunFrame once
// a frame. Other stand-ins (UniRx, DOTween, Spine) hook their per-frame work onto these events.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Raised once a frame, after the scripts' Update calls.</summary>
        public static event System.Action Updated;

        /// <summary>Raised once a frame, after the scripts' LateUpdate calls.</summary>
        public static event System.Action LateUpdated;

        /// <summary>Raised once a frame, at the end of the frame.</summary>
        public static event System.Action EndOfFrame;

        /// <summary>Game time a frame lasts when RunFrame is called without a duration (60 frames a second).</summary>
        public static float DefaultFrameTime = 1f / 60f;

        static readonly object s_lock = new object();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invocations = new List<Invocation>();
        static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();

        /// <summary>The main thread's context, as Unity's: work posted to it (await continuations) runs
        /// in the next frame on the thread that runs the frames.</summary>
        public static readonly MainThreadContext SynchronizationContext = new MainThreadContext();

        internal static void Register(MonoBehaviour mb)
        {
            lock (s_lock) s_behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            lock (s_lock) s_behaviours.Remove(mb);
        }

        internal static void AddCoroutine(Coroutine co)
        {
            lock (s_lock) s_coroutines.Add(co);
        }

        internal static void AddInvocation(Invocation inv)
        {
            lock (s_lock) s_invocations.Add(inv);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyPending && delay <= 0f) return;
            if (delay <= 0f) obj.m_DestroyPending = true;
            lock (s_lock) s_destroys.Add((obj, Time.time + delay));
        }

        /// <summary>Runs one frame of the given game-time length: Start, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void RunFrame() => RunFrame(DefaultFrameTime);

        public static void RunFrame(float deltaTime)
        {
            var previous = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            try
            {
                Time.Advance(deltaTime);
                SynchronizationContext.Bind();

                // Start, for every script that became active and enabled since the last frame.
                foreach (var mb in Snapshot(s_behaviours))
                    if (!mb.m_Started && mb.isActiveAndEnabled) mb.RunStart();

                Physics2D.Step();
                foreach (var mb in Snapshot(s_behaviours))
                    if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "Update");
                SynchronizationContext.RunPending();
                Updated?.Invoke();

                RunInvocations();
                foreach (var co in Snapshot(s_coroutines))
                {
                    if (co.m_Done) continue;
                    if (co.ReadyInUpdate()) co.Step();
                }
                Prune();

                foreach (var mb in Snapshot(s_behaviours))
                    if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
                LateUpdated?.Invoke();

                foreach (var co in Snapshot(s_coroutines))
                    if (!co.m_Done && co.WaitsForEndOfFrame) co.Step();
                Prune();
                EndOfFrame?.Invoke();

                RunDestroys();
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static List<T> Snapshot<T>(List<T> list)
        {
            lock (s_lock) return new List<T>(list);
        }

        static void Prune()
        {
            lock (s_lock) s_coroutines.RemoveAll(c => c.m_Done);
        }

        static void Call(MonoBehaviour mb, string message)
        {
            if (MonoBehaviour.FindMessage(mb.GetType(), message) != null) mb.CallMessage(message);
        }

        static void RunInvocations()
        {
            foreach (var inv in Snapshot(s_invocations))
            {
                if (inv.Cancelled || inv.Owner == null) { Remove(inv); continue; }
                if (Time.time < inv.At || !inv.Owner.isActiveAndEnabled) continue;
                inv.Owner.InvokeMessage(inv.MethodName, null);
                if (inv.RepeatRate > 0f && !inv.Cancelled) inv.At += inv.RepeatRate;
                else { Remove(inv); inv.Owner.InvocationDone(inv); }
            }
        }

        static void Remove(Invocation inv)
        {
            lock (s_lock) s_invocations.Remove(inv);
        }

        static void RunDestroys()
        {
            List<Object> due = new List<Object>();
            lock (s_lock)
            {
                for (int i = 0; i < s_destroys.Count; i++)
                {
                    if (s_destroys[i].at > Time.time) continue;
                    due.Add(s_destroys[i].obj);
                    s_destroys.RemoveAt(i--);
                }
            }
            foreach (var o in due)
                if (!o.m_Destroyed) o.DestroyNow();
        }

        internal sealed class Invocation
        {
            public readonly MonoBehaviour Owner;
            public readonly string MethodName;
            public float At;
            public readonly float RepeatRate;
            public bool Cancelled;

            public Invocation(MonoBehaviour owner, string methodName, float at, float repeatRate)
            {
                Owner = owner;
                MethodName = methodName;
                At = at;
                RepeatRate = repeatRate;
            }
        }

        /// <summary>Queue of work posted from any thread, run on the frame thread once a frame.</summary>
        public sealed class MainThreadContext : System.Threading.SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback cb, object state)> m_Queue = new Queue<(SendOrPostCallback, object)>();
            int m_ThreadId = -1;

            internal void Bind() => m_ThreadId = Environment.CurrentManagedThreadId;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (m_Queue) m_Queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == m_ThreadId) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override System.Threading.SynchronizationContext CreateCopy() => this;

            /// <summary>Runs the work queued so far (work it queues waits for the next frame).</summary>
            public void RunPending()
            {
                int n;
                lock (m_Queue) n = m_Queue.Count;
                for (int i = 0; i < n; i++)
                {
                    (SendOrPostCallback cb, object state) item;
                    lock (m_Queue) item = m_Queue.Dequeue();
                    try
                    {
                        item.cb(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}

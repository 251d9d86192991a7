// Stand-in for Unity's UnityEngine (engine core): coroutines and the yield instructions, run by EngineLoop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_WaitFrame;
        float m_WaitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Wait = null;
        }

        /// <summary>Runs the routine up to its next yield and records what it waits for.</summary>
        internal void Step()
        {
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { Finish(); return; }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Finish();
                    return;
                }
                if (m_Done) return;
                if (!moved) { m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) m_WaitUntil = Time.time + ws.m_Seconds;
                return;
            }
        }

        void Finish()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Owner?.m_Coroutines.Remove(this);
        }

        internal bool WaitsForEndOfFrame => m_Wait is WaitForEndOfFrame;

        /// <summary>Whether the routine may go on in the update phase of the current frame.</summary>
        internal bool ReadyInUpdate()
        {
            object w = m_Wait;
            if (w is WaitForEndOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= m_WaitUntil;
            if (w is Coroutine other) return other.m_Done;
            if (w is CustomYieldInstruction custom) return !custom.keepWaiting;
            if (w is AsyncOperation op) return op.isDone;
            // Unity's scheduler has no case for a Task and resumes after one frame. Here the
            // routine waits until the task completes.
            if (w is System.Threading.Tasks.Task task) return task.IsCompleted;
            // null, WaitForFixedUpdate and any other value: the next frame.
            return Time.frameCount > m_WaitFrame;
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly System.Func<bool> m_Predicate;

        public WaitUntil(System.Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly System.Func<bool> m_Predicate;

        public WaitWhile(System.Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => m_Predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public bool isDone => m_IsDone;

        /// <summary>
        /// This stub gives only 0 until Complete and then 1. Unity's operations report progress in
        /// between.
        /// </summary>
        public virtual float progress => m_IsDone ? 1f : 0f;

        /// <summary>Marks the operation done (called by the stand-in's loaders).</summary>
        internal void Complete()
        {
            m_IsDone = true;
        }
    }
}

// Stand-in for the Unity engine: Coroutine, YieldInstruction and the built-in waits.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>
        /// While true, a coroutine that yielded this instruction stays suspended. Stand-ins
        /// (asset requests, tweens) override it with their own wait condition.
        /// </summary>
        protected internal virtual bool KeepWaiting => false;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>Suspends for the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    /// <summary>An asynchronous engine operation (scene load or unload, asset request).</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool m_isDone;

        public bool isDone => m_isDone;

        public float progress { get; internal set; }

        /// <summary>While false, a scene load stops at 0.9 progress and does not finish.</summary>
        public bool allowSceneActivation { get; set; } = true;

        protected internal override bool KeepWaiting => !m_isDone;

        /// <summary>Finishes the operation: isDone and progress 1.</summary>
        protected internal void Complete()
        {
            if (m_isDone)
            {
                return;
            }
            m_isDone = true;
            progress = 1f;
        }
    }
}

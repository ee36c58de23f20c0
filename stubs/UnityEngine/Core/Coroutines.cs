// Stand-in for the Unity engine: Coroutine and the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A running coroutine; yield it to wait until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Finished;
        internal Func<bool> Wait;
        internal Coroutines.Phase WaitPhase;
        internal int ResumeFrame;
        internal readonly List<Coroutine> Continuations = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            Owner = owner;
            Root = root;
            MethodName = methodName;
            Stack.Push(root);
        }

        protected internal override bool KeepWaiting => !Finished;
    }

    /// <summary>Runs coroutines: each resumes in the phase of the frame its last yield asks for.</summary>
    internal static class Coroutines
    {
        internal enum Phase
        {
            Update,
            EndOfFrame,
            /// <summary>Right after the frame's scene loads finish, before Start: as the engine resumes a wait on a load.</summary>
            AsyncOperation
        }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Reset()
        {
            running.Clear();
        }

        /// <summary>Runs the routine up to its first yield now, like the engine.</summary>
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine coroutine = new Coroutine(owner, routine, methodName);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                coroutine.Finished = true;
                return coroutine;
            }
            running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.Owner == (object)owner && match(c))
                {
                    Finish(c);
                }
            }
        }

        /// <summary>Stops every coroutine of the behaviour (its object was deactivated or destroyed).</summary>
        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        private static void Finish(Coroutine c)
        {
            c.Finished = true;
            running.Remove(c);
        }

        /// <summary>Resumes the coroutines waiting on this phase whose wait is over.</summary>
        internal static void Run(Phase phase)
        {
            int frame = Time.frameCount;
            foreach (Coroutine c in running.ToArray())
            {
                if (c.Finished || c.WaitPhase != phase || c.ResumeFrame > frame || (c.Wait != null && c.Wait()))
                {
                    continue;
                }
                Advance(c);
            }
        }

        private static void Advance(Coroutine c)
        {
            c.Wait = null;
            while (!c.Finished)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.Finished)
                {
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0)
                    {
                        Finish(c);
                        // Whoever yielded this coroutine goes on at once, as in the engine.
                        foreach (Coroutine waiting in c.Continuations)
                        {
                            if (!waiting.Finished && waiting.Wait != null && !waiting.Wait())
                            {
                                Advance(waiting);
                            }
                        }
                        return;
                    }
                    continue;
                }
                if (Suspend(c, top.Current))
                {
                    return;
                }
            }
        }

        /// <summary>Sets the coroutine's wait for the yielded value; false when it goes on at once (a nested routine).</summary>
        private static bool Suspend(Coroutine c, object yielded)
        {
            c.WaitPhase = Phase.Update;
            c.ResumeFrame = Time.frameCount + 1;
            switch (yielded)
            {
                case IEnumerator nested:
                    c.Stack.Push(nested);
                    return false;
                case WaitForSeconds seconds:
                    float until = Time.time + seconds.seconds;
                    c.Wait = () => Time.time < until;
                    return true;
                case WaitForEndOfFrame _:
                    c.WaitPhase = Phase.EndOfFrame;
                    c.ResumeFrame = Time.frameCount;
                    return true;
                case Coroutine other when !other.Finished:
                    other.Continuations.Add(c);
                    c.ResumeFrame = Time.frameCount;
                    c.Wait = () => !other.Finished;
                    return true;
                case AsyncOperation operation when !operation.isDone:
                    c.WaitPhase = Phase.AsyncOperation;
                    c.ResumeFrame = Time.frameCount;
                    c.Wait = () => !operation.isDone;
                    return true;
                case YieldInstruction instruction:
                    if (!instruction.KeepWaiting)
                    {
                        // Already done: the engine still resumes on the next frame.
                        return true;
                    }
                    c.ResumeFrame = Time.frameCount;
                    c.Wait = () => instruction.KeepWaiting;
                    return true;
                default:
                    return true;
            }
        }
    }
}

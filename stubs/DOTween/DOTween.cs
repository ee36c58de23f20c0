// Stand-in for the DOTween library: DOTween (creating tweens, the list of live tweens and their updates).
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>Live tweens not nested in a sequence, in creation order.</summary>
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenUpdater updater;

        /// <summary>Recycling and log settings change nothing here; safe mode (killing tweens whose target is destroyed) is always on.</summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
        }

        /// <summary>Only a preallocation hint in the library: the list here grows as needed.</summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            tweens.Capacity = System.Math.Max(tweens.Capacity, tweenersCapacity + sequencesCapacity);
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, ValuePlugins.Float));
        }

        /// <summary>Advances the UpdateType.Manual tweens.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            Step(UpdateType.Manual, deltaTime);
        }

        public static int PauseAll()
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.IsPlaying())
                {
                    t.DoPause();
                    count++;
                }
            }
            return count;
        }

        /// <summary>The live tweens that are not playing, or null when there are none.</summary>
        public static List<Tween> PausedTweens()
        {
            List<Tween> paused = tweens.FindAll(t => t.active && !t.IsPlaying());
            return paused.Count > 0 ? paused : null;
        }

        /// <summary>Completes the live tweens on the given target; returns how many.</summary>
        internal static int CompleteTarget(object target)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && t.target == target && !t.isComplete)
                {
                    t.Complete();
                    count++;
                }
            }
            return count;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureUpdater();
            tweens.Add(t);
            return t;
        }

        internal static TweenerCore<T, T, TOptions> Create<T, TOptions>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValuePlugins.Lerp<T> lerp) where TOptions : struct
        {
            TweenerCore<T, T, TOptions> t = new TweenerCore<T, T, TOptions>(getter, setter, endValue, duration, lerp);
            t.target = target;
            return Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        /// <summary>One update of the tweens of the given type; tweens added meanwhile wait for the next.</summary>
        internal static void Step(UpdateType type, float dt)
        {
            EnsureUpdater();
            foreach (Tween t in tweens.ToArray())
            {
                if (t.updateType == type && t.parent == null)
                {
                    t.Update(dt);
                }
            }
        }

        /// <summary>The hidden object whose Update advances the UpdateType.Normal tweens each frame.</summary>
        private static void EnsureUpdater()
        {
            if (updater == null || updater.gameObject == null)
            {
                // A destroyed updater means the world it lived in was torn down: its tweens go with it.
                if (!ReferenceEquals(updater, null))
                {
                    foreach (Tween t in tweens)
                    {
                        t.Deactivate();
                    }
                    tweens.Clear();
                }
                GameObject go = new GameObject("[DOTween]");
                updater = go.AddComponent<DOTweenUpdater>();
                Object.DontDestroyOnLoad(go);
            }
        }
    }

    /// <summary>Created on first use; advances the UpdateType.Normal tweens in the engine's frame loop.</summary>
    internal sealed class DOTweenUpdater : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step(UpdateType.Normal, Time.deltaTime);
        }
    }

    /// <summary>Keeps a coroutine waiting until the tween completes or is killed.</summary>
    internal sealed class TweenCompletionWait : YieldInstruction
    {
        private readonly Tween tween;

        internal TweenCompletionWait(Tween tween)
        {
            this.tween = tween;
        }

        protected internal override bool KeepWaiting => tween.active && !tween.isComplete;
    }
}

// Stand-in for the DOTween library: Tween (playback, delay, loops, callbacks and lifetime shared by tweeners and sequences) and Tweener.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object id;
        public string stringId;
        public TweenCallback onComplete;
        public TweenCallback onRewind;

        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool autoKill = true;
        internal UpdateType updateType = UpdateType.Normal;
        internal Sequence parent;
        internal object target;
        internal bool isComplete;
        /// <summary>Time played across the loops, the delay left out.</summary>
        internal float elapsed;
        /// <summary>Rendered at least once: a tweener has taken its start value.</summary>
        internal bool started;
        /// <summary>Set while going back to the start, so sequences fire no callbacks on the way.</summary>
        internal bool rewinding;
        /// <summary>Bumped whenever a rewind, restart or jump takes the playback over, so a render in progress stops.</summary>
        internal int generation;

        private bool isPlaying = true;
        private bool isBackwards;
        private float delayElapsed;
        /// <summary>Where a zero-length tween stands: at its end or at its start.</summary>
        private bool zeroAtEnd;

        public bool active { get; internal set; } = true;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        private bool Controllable => active && parent == null;

        /// <summary>Shows the tween at the given fraction (0..1) of one loop.</summary>
        internal abstract void Render(float fraction);

        /// <summary>Called between two loops, before the next loop starts over.</summary>
        internal virtual void OnLoopRestart()
        {
        }

        /// <summary>Called after a rewind or restart has brought the tween back to its start.</summary>
        internal virtual void ResetPlayback()
        {
        }

        internal virtual void OnKill()
        {
        }

        public bool IsActive()
        {
            return active;
        }

        public bool IsPlaying()
        {
            return active && isPlaying;
        }

        public void PlayForward()
        {
            if (!Controllable)
            {
                return;
            }
            isBackwards = false;
            isPlaying = !isComplete;
        }

        public void PlayBackwards()
        {
            if (!Controllable)
            {
                return;
            }
            isBackwards = true;
            isComplete = false;
            isPlaying = elapsed > 0f;
        }

        internal void DoPlay()
        {
            if (Controllable && (isBackwards ? elapsed > 0f : !isComplete))
            {
                isPlaying = true;
            }
        }

        internal void DoPause()
        {
            if (Controllable)
            {
                isPlaying = false;
            }
        }

        public void Rewind(bool includeDelay = true)
        {
            if (!Controllable)
            {
                return;
            }
            bool moved = elapsed > 0f || isComplete || (includeDelay && delayElapsed > 0f);
            generation++;
            isPlaying = false;
            isComplete = false;
            if (includeDelay)
            {
                delayElapsed = 0f;
            }
            GoToStart();
            if (moved)
            {
                onRewind?.Invoke();
            }
        }

        public void Restart(bool from = true, float changeDelayTo = -1f)
        {
            if (!Controllable)
            {
                return;
            }
            generation++;
            if (changeDelayTo >= 0f)
            {
                delay = changeDelayTo;
            }
            isComplete = false;
            isBackwards = false;
            delayElapsed = from ? 0f : delay;
            GoToStart();
            isPlaying = true;
        }

        /// <summary>Jumps to the end, firing what lies on the way and onComplete. Infinite loops never complete.</summary>
        public void Complete()
        {
            if (!Controllable || loops < 0 || isComplete)
            {
                return;
            }
            int gen = ++generation;
            delayElapsed = delay;
            isBackwards = false;
            zeroAtEnd = true;
            MoveTo(FullDuration);
            if (active && gen == generation)
            {
                Finish();
            }
        }

        /// <summary>Jumps to the given time (delay left out); reaching the end completes the tween.</summary>
        public void Goto(float to, bool andPlay = false)
        {
            if (!Controllable)
            {
                return;
            }
            int gen = ++generation;
            delayElapsed = delay;
            zeroAtEnd = to >= FullDuration;
            MoveTo(to);
            if (!active || gen != generation)
            {
                return;
            }
            if (elapsed >= FullDuration)
            {
                if (!isComplete)
                {
                    Finish();
                }
                return;
            }
            isComplete = false;
            isPlaying = andPlay;
        }

        public void Kill(bool complete = false)
        {
            if (!Controllable)
            {
                return;
            }
            if (complete)
            {
                Complete();
                if (!active)
                {
                    return;
                }
            }
            Deactivate();
            DOTween.Remove(this);
        }

        internal void Deactivate()
        {
            active = false;
            isPlaying = false;
            generation++;
            OnKill();
        }

        /// <summary>A yield instruction that lets a coroutine wait until this tween completes or is killed.</summary>
        public YieldInstruction WaitForCompletion()
        {
            return new TweenCompletionWait(this);
        }

        /// <summary>One step of a tween that is not nested in a sequence.</summary>
        internal void Update(float dt)
        {
            if (!active || !isPlaying)
            {
                return;
            }
            // Safe mode: a tween whose target was destroyed is killed.
            if (target is UnityEngine.Object obj && obj == null)
            {
                Kill();
                return;
            }
            if (isBackwards)
            {
                zeroAtEnd = false;
                MoveTo(elapsed - dt);
                if (active && elapsed <= 0f)
                {
                    isPlaying = false;
                    onRewind?.Invoke();
                }
                return;
            }
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay)
                {
                    return;
                }
                dt = delayElapsed - delay;
                delayElapsed = delay;
            }
            int gen = generation;
            zeroAtEnd = true;
            MoveTo(elapsed + dt);
            if (active && gen == generation && elapsed >= FullDuration)
            {
                Finish();
            }
        }

        /// <summary>Renders a tween nested in a sequence at its local time there (its delay included).</summary>
        internal void RenderNested(float local)
        {
            if (local < delay && !started)
            {
                return;
            }
            bool wasAtEnd = zeroAtEnd;
            zeroAtEnd = local >= delay;
            float e = Math.Min(Math.Max(local - delay, 0f), FullDuration);
            // Sums of float times in a sequence land a hair short of a child's end.
            if (FullDuration - e < 1e-4f)
            {
                e = FullDuration;
            }
            if (started && e == elapsed && wasAtEnd == zeroAtEnd)
            {
                return;
            }
            MoveTo(e);
            if (e >= FullDuration && zeroAtEnd)
            {
                if (!isComplete)
                {
                    isComplete = true;
                    onComplete?.Invoke();
                }
            }
            else
            {
                isComplete = false;
            }
        }

        private void Finish()
        {
            isComplete = true;
            isPlaying = false;
            int gen = generation;
            onComplete?.Invoke();
            if (autoKill && active && gen == generation)
            {
                Kill();
            }
        }

        private void GoToStart()
        {
            zeroAtEnd = false;
            if (started)
            {
                rewinding = true;
                MoveTo(0f);
                rewinding = false;
            }
            elapsed = 0f;
            ResetPlayback();
        }

        /// <summary>Index of the loop the time e falls in; the very end stays in the last loop.</summary>
        private int LoopOf(float e)
        {
            if (duration <= 0f)
            {
                return 0;
            }
            int i = (int)(e / duration);
            return loops > 0 ? Math.Min(i, loops - 1) : i;
        }

        /// <summary>Renders the tween at time e (delay left out), passing each loop's end on the way forward.</summary>
        private void MoveTo(float e)
        {
            e = Math.Clamp(e, 0f, FullDuration);
            int gen = generation;
            while (active && gen == generation)
            {
                int from = LoopOf(elapsed);
                int to = LoopOf(e);
                started = true;
                if (to <= from)
                {
                    elapsed = e;
                    Render(duration > 0f ? (e - to * duration) / duration : (zeroAtEnd ? 1f : 0f));
                    return;
                }
                elapsed = (from + 1) * duration;
                Render(1f);
                if (!active || gen != generation)
                {
                    return;
                }
                OnLoopRestart();
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }
}

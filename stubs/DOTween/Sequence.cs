// Stand-in for the DOTween library: Sequence (tweens, intervals and callbacks laid out on one timeline).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Lays tweens and callbacks on one timeline kept sorted by start time. Insert takes a tween
    /// off DOTween's live list, so only the sequence advances it, and stretches the duration to
    /// that tween's end. Render turns the eased fraction into a sequence time and passes each child
    /// its local time. Going forward, each callback fires once, except while rewinding; when time
    /// moves back before a callback, it is set to fire again.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        /// <summary>Kept in time order; items at the same time keep the order they were added in.</summary>
        private readonly List<Item> items = new List<Item>();
        private float lastItemTime;
        private float lastRendered;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        /// <summary>Adds the tween at the time of the last item added.</summary>
        public Sequence Join(Tween t)
        {
            return Insert(lastItemTime, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t == this || !t.active || t.parent != null || !active)
            {
                return this;
            }
            DOTween.Remove(t);
            t.parent = this;
            Add(new Item { time = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastItemTime = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (active)
            {
                Add(new Item { time = atPosition, callback = callback });
                duration = Math.Max(duration, atPosition);
            }
            return this;
        }

        private void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].time > item.time)
            {
                i--;
            }
            items.Insert(i, item);
            lastItemTime = item.time;
        }

        internal override void Render(float fraction)
        {
            float t = duration > 0f ? EaseCurves.Evaluate(ease, easeCurve, fraction) * duration : 0f;
            bool forward = t >= lastRendered;
            lastRendered = t;
            int gen = generation;
            if (forward)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Item item = items[i];
                    if (item.tween != null)
                    {
                        item.tween.RenderNested(t - item.time);
                    }
                    else if (!item.fired && t >= item.time && !rewinding)
                    {
                        item.fired = true;
                        item.callback?.Invoke();
                    }
                    if (!active || gen != generation)
                    {
                        return;
                    }
                }
                return;
            }
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item item = items[i];
                if (item.tween != null)
                {
                    item.tween.RenderNested(t - item.time);
                }
                else if (t < item.time)
                {
                    item.fired = false;
                }
            }
        }

        internal override void OnLoopRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                items[i].tween?.RenderNested(-1f);
            }
            ResetPlayback();
        }

        internal override void ResetPlayback()
        {
            foreach (Item item in items)
            {
                item.fired = false;
            }
            lastRendered = 0f;
        }

        internal override void OnKill()
        {
            foreach (Item item in items)
            {
                if (item.tween != null && item.tween.active)
                {
                    item.tween.Deactivate();
                }
            }
        }
    }
}

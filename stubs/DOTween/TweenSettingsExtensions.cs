// Stand-in for the DOTween library: the chained settings (TweenSettingsExtensions) and Play/Pause (TweenExtensions).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.ease = ease;
                t.easeCurve = null;
            }
            return t;
        }

        /// <summary>Eases along the curve, read over the time range 0..1.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null && t.active && animCurve != null)
            {
                t.easeCurve = animCurve;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active)
            {
                t.delay = delay;
            }
            return t;
        }

        /// <summary>-1 loops forever; each loop starts over from the start.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active)
            {
                // Values below -1 stay as given in this stub, whereas DOTween turns them into -1
                // (infinite). In both, 0 becomes 1.
                t.loops = loops == 0 ? 1 : loops;
            }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.active)
            {
                t.autoKill = autoKillOnCompletion;
            }
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            if (t != null && t.active)
            {
                t.updateType = updateType;
            }
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active)
            {
                t.id = id;
                t.stringId = id as string;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onComplete = action;
            }
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t?.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t?.DoPause();
            return t;
        }
    }
}

// Stand-in for the DOTween library: the shortcut tweens on Transform and RectTransform (ShortcutExtensions, DOTweenModuleUI).
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, endValue, duration, ValuePlugins.Vector3);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.localScale.x, v => target.localScale = new Vector3(v, target.localScale.y, target.localScale.z), endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<float, float, FloatOptions> DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.localScale.y, v => target.localScale = new Vector3(target.localScale.x, v, target.localScale.z), endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.position.y, v => target.position = new Vector3(target.position.x, v, target.position.z), endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration, ValuePlugins.Float);
        }

        /// <summary>Turns the euler angles to endValue: the shortest way (Fast) or straight as given (FastBeyond360).</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            ValuePlugins.Lerp<Vector3> lerp = ValuePlugins.Vector3;
            // Only Fast changes the path in this stub. Every other mode runs the straight euler
            // lerp, as FastBeyond360 does. That includes LocalAxisAdd and WorldAxisAdd, which in
            // DOTween add endValue to the current rotation.
            if (mode == RotateMode.Fast)
            {
                lerp = (a, b, t) => new Vector3(a.x + Shortest(a.x, b.x) * t, a.y + Shortest(a.y, b.y) * t, a.z + Shortest(a.z, b.z) * t);
            }
            return DOTween.Create<Vector3, VectorOptions>(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, lerp);
        }

        private static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f)
            {
                d -= 360f;
            }
            else if (d < -180f)
            {
                d += 360f;
            }
            return d;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, VectorOptions>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, ValuePlugins.Vector2);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, VectorOptions>(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, ValuePlugins.Vector2);
        }

        /// <summary>Completes every live tween on this target; returns how many.</summary>
        public static int DOComplete(this Component target)
        {
            return DOTween.CompleteTarget(target);
        }
    }
}

// Stand-in for DOTween Pro: DOTweenAnimation (a component that builds one tween from its settings when it starts).
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Only these types exist in this stub. DOTween Pro also has types such as LocalRotate, Text,
    /// PunchPosition and ShakePosition.
    /// </summary>
    public enum DOTweenAnimationType
    {
        None,
        Move,
        LocalMove,
        Rotate,
        Scale,
        Color,
        Fade,
        UIWidthHeight
    }
}

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType;
        /// <summary>What is animated; when unset, the matching component on this object.</summary>
        public Component target;
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public string id = "";
        public bool autoPlay = true;
        public bool autoKill = true;
        /// <summary>End value of Fade.</summary>
        public float endValueFloat;
        /// <summary>End value of Move (a RectTransform moves its anchored position), LocalMove, Rotate, Scale and UIWidthHeight.</summary>
        public Vector3 endValueV3;
        /// <summary>End value of Color.</summary>
        public Color endValueColor;
        public Tween tween;

        public bool TweenCreated { get; private set; }

        private void Start()
        {
            CreateTween();
        }

        /// <summary>Builds the tween from the settings, replacing the one built before.</summary>
        public void CreateTween()
        {
            tween?.Kill();
            tween = Build();
            if (tween == null)
            {
                return;
            }
            tween.SetDelay(delay).SetLoops(loops).SetAutoKill(autoKill).SetEase(easeType);
            if (!string.IsNullOrEmpty(id))
            {
                tween.SetId(id);
            }
            if (!autoPlay)
            {
                tween.Pause();
            }
            TweenCreated = true;
        }

        public void DOKill()
        {
            tween?.Kill();
        }

        private Tween Build()
        {
            Transform tf = target != null ? target.transform : transform;
            switch (animationType)
            {
                case DOTweenAnimationType.Move:
                    if (tf is RectTransform rt)
                    {
                        return rt.DOAnchorPos(endValueV3, duration);
                    }
                    return DOTween.Create<Vector3, VectorOptions>(tf, () => tf.position, v => tf.position = v, endValueV3, duration, ValuePlugins.Vector3);
                case DOTweenAnimationType.LocalMove:
                    return DOTween.Create<Vector3, VectorOptions>(tf, () => tf.localPosition, v => tf.localPosition = v, endValueV3, duration, ValuePlugins.Vector3);
                case DOTweenAnimationType.Rotate:
                    return tf.DORotate(endValueV3, duration);
                case DOTweenAnimationType.Scale:
                    return tf.DOScale(endValueV3, duration);
                case DOTweenAnimationType.UIWidthHeight:
                    return (tf as RectTransform)?.DOSizeDelta(endValueV3, duration);
                // In this stub, Fade and Color work only on a CanvasGroup or UI Graphic and give
                // no tween otherwise. DOTween Pro also tweens targets such as SpriteRenderer and
                // Light.
                case DOTweenAnimationType.Fade:
                    CanvasGroup group = target as CanvasGroup ?? (target == null ? GetComponent<CanvasGroup>() : null);
                    if (group != null)
                    {
                        return group.DOFade(endValueFloat, duration);
                    }
                    return FindGraphic()?.DOFade(endValueFloat, duration);
                case DOTweenAnimationType.Color:
                    return FindGraphic()?.DOColor(endValueColor, duration);
                default:
                    return null;
            }
        }

        private Graphic FindGraphic()
        {
            return target as Graphic ?? (target == null ? GetComponent<Graphic>() : null);
        }
    }
}

// Stand-in for the DOTween library: the shortcut tweens on UI graphics, images and canvas groups (DOTweenModuleUI).
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        /// <summary>Tweens the colour's alpha alone.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            }, endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Create<Color, ColorOptions>(target, () => target.color, v => target.color = v, endValue, duration, ValuePlugins.Color);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            // This stub does not clamp endValue, whereas DOTween's DOFillAmount clamps it to the
            // range 0 to 1.
            return DOTween.Create<float, FloatOptions>(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration, ValuePlugins.Float);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Create<float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration, ValuePlugins.Float);
        }
    }
}

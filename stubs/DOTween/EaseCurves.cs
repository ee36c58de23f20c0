// Stand-in for the DOTween library: the standard easing formulas behind each Ease.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        private const float Overshoot = 1.70158f;

        /// <summary>Eased fraction for the fraction p (0..1) of a tween's time; a curve, when given, is used instead.</summary>
        internal static float Evaluate(Ease ease, AnimationCurve curve, float p)
        {
            if (curve != null)
            {
                // The curve is read at p itself, so keys placed after time 1 are never reached and
                // a curve ending before 1 holds its last value. DOTween instead scales p by the
                // time of the curve's last key.
                return curve.Evaluate(p);
            }
            if (p <= 0f || p >= 1f)
            {
                return p <= 0f ? 0f : 1f;
            }
            switch (ease)
            {
                case Ease.InSine: return 1f - MathF.Cos(p * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(p * MathF.PI / 2f);
                case Ease.InOutSine: return (1f - MathF.Cos(p * MathF.PI)) / 2f;
                case Ease.InQuad: return In(p, 2);
                case Ease.OutQuad: return Out(p, 2);
                case Ease.InOutQuad: return InOut(p, 2);
                case Ease.InCubic: return In(p, 3);
                case Ease.OutCubic: return Out(p, 3);
                case Ease.InOutCubic: return InOut(p, 3);
                case Ease.InQuart: return In(p, 4);
                case Ease.OutQuart: return Out(p, 4);
                case Ease.InOutQuart: return InOut(p, 4);
                case Ease.InQuint: return In(p, 5);
                case Ease.OutQuint: return Out(p, 5);
                case Ease.InOutQuint: return InOut(p, 5);
                case Ease.InExpo: return MathF.Pow(2f, 10f * p - 10f);
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * p);
                case Ease.InOutExpo:
                    return p < 0.5f ? MathF.Pow(2f, 20f * p - 10f) / 2f : (2f - MathF.Pow(2f, -20f * p + 10f)) / 2f;
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - p * p);
                case Ease.OutCirc: return MathF.Sqrt(1f - (p - 1f) * (p - 1f));
                case Ease.InOutCirc:
                    return p < 0.5f ? (1f - MathF.Sqrt(1f - 4f * p * p)) / 2f : (MathF.Sqrt(1f - MathF.Pow(-2f * p + 2f, 2f)) + 1f) / 2f;
                case Ease.InBack: return (Overshoot + 1f) * p * p * p - Overshoot * p * p;
                case Ease.OutBack:
                {
                    float q = p - 1f;
                    return 1f + (Overshoot + 1f) * q * q * q + Overshoot * q * q;
                }
                case Ease.InOutBack:
                {
                    const float s = Overshoot * 1.525f;
                    float q = 2f * p;
                    if (p < 0.5f)
                    {
                        return q * q * ((s + 1f) * q - s) / 2f;
                    }
                    q -= 2f;
                    return (q * q * ((s + 1f) * q + s) + 2f) / 2f;
                }
                // Any ease not handled above runs linear in this stub. DOTween gives the Elastic,
                // Bounce and Flash eases their own curves.
                default: return p;
            }
        }

        private static float In(float p, int n)
        {
            return MathF.Pow(p, n);
        }

        private static float Out(float p, int n)
        {
            return 1f - MathF.Pow(1f - p, n);
        }

        private static float InOut(float p, int n)
        {
            return p < 0.5f ? MathF.Pow(2f, n - 1) * MathF.Pow(p, n) : 1f - MathF.Pow(-2f * p + 2f, n) / 2f;
        }
    }
}

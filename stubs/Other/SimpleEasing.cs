// Stand-in for the Kaj.SimpleEasing library: SimpleEasing (Penner-style easing of a start value by a change over a duration).
using System;

namespace Kaj.SimpleEasing
{
    public static class SimpleEasing
    {
        public enum EaseType
        {
            EaseLinear,
            EaseInQuad,
            EaseOutQuad,
            EaseInOutQuad,
            EaseInCubic,
            EaseOutCubic,
            EaseInOutCubic,
            EaseInSine,
            EaseOutSine,
            EaseInOutSine,
            EaseInExpo,
            EaseOutExpo,
            EaseInOutExpo
        }

        /// <summary>Value at time t of an ease starting at start and moving by change over duration.</summary>
        public static float SimpleEase(EaseType type, float t, float start, float change, float duration)
        {
            float p = duration <= 0f ? 1f : Math.Clamp(t / duration, 0f, 1f);
            return start + change * Fraction(type, p);
        }

        private static float Fraction(EaseType type, float p)
        {
            switch (type)
            {
                case EaseType.EaseInQuad: return p * p;
                case EaseType.EaseOutQuad: return p * (2f - p);
                case EaseType.EaseInOutQuad: return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
                case EaseType.EaseInCubic: return p * p * p;
                case EaseType.EaseOutCubic: return 1f - (1f - p) * (1f - p) * (1f - p);
                case EaseType.EaseInOutCubic: return p < 0.5f ? 4f * p * p * p : 1f - 4f * (1f - p) * (1f - p) * (1f - p);
                case EaseType.EaseInSine: return 1f - MathF.Cos(p * MathF.PI / 2f);
                case EaseType.EaseOutSine: return MathF.Sin(p * MathF.PI / 2f);
                case EaseType.EaseInOutSine: return (1f - MathF.Cos(p * MathF.PI)) / 2f;
                case EaseType.EaseInExpo: return p <= 0f ? 0f : MathF.Pow(2f, 10f * (p - 1f));
                case EaseType.EaseOutExpo: return p >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * p);
                case EaseType.EaseInOutExpo:
                    if (p <= 0f || p >= 1f)
                    {
                        return p;
                    }
                    return p < 0.5f ? MathF.Pow(2f, 20f * p - 10f) / 2f : (2f - MathF.Pow(2f, -20f * p + 10f)) / 2f;
                default: return p;
            }
        }
    }
}

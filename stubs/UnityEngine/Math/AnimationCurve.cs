// Stand-in for the Unity engine: AnimationCurve.
using System;

namespace UnityEngine
{
    /// <summary>Keyframes joined by cubic Hermite segments (the keys' tangents); outside the keys the wrap modes apply.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        /// <summary>A copy of the keys, sorted by time; setting sorts a copy.</summary>
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Keys.Length;

        public float Evaluate(float time)
        {
            int count = m_Keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1)
            {
                return m_Keys[0].value;
            }
            float start = m_Keys[0].time;
            float end = m_Keys[count - 1].time;
            float span = end - start;
            if (time < start)
            {
                time = Wrap(time, start, span, preWrapMode);
            }
            else if (time > end)
            {
                time = Wrap(time, start, span, postWrapMode);
            }
            if (time <= start)
            {
                return m_Keys[0].value;
            }
            if (time >= end)
            {
                return m_Keys[count - 1].value;
            }
            int i = 1;
            while (m_Keys[i].time < time)
            {
                i++;
            }
            return Hermite(m_Keys[i - 1], m_Keys[i], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        /// <summary>
        /// Blends the two keys with plain cubic Hermite terms from their tangents only. Unity also
        /// applies key weights when a key's weighted mode is set, but this stub's Keyframe holds no
        /// weights, so every segment here is unweighted.
        /// </summary>
        private static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}

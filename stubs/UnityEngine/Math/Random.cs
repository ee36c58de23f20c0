// Stand-in for the Unity engine: Random.
using System;

namespace UnityEngine
{
    /// <summary>The engine's global generator: xorshift128, seeded from the clock until InitState is called.</summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0;
            internal uint s1;
            internal uint s2;
            internal uint s3;
        }

        private static State current = Seeded(Environment.TickCount);

        public static State state
        {
            get { return current; }
            set { current = value; }
        }

        public static void InitState(int seed)
        {
            current = Seeded(seed);
        }

        private static State Seeded(int seed)
        {
            State s;
            unchecked
            {
                s.s0 = (uint)seed;
                s.s1 = s.s0 * 1812433253u + 1u;
                s.s2 = s.s1 * 1812433253u + 1u;
                s.s3 = s.s2 * 1812433253u + 1u;
            }
            return s;
        }

        private static uint NextUInt()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        /// <summary>An int in [min, max): max is excluded; min when both are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            }
            return minInclusive;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        /// <summary>A uniformly distributed rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                float u1 = value;
                float u2 = value * 2f * Mathf.PI;
                float u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1);
                float b = Mathf.Sqrt(u1);
                return Quaternion.Normalize(new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3)));
            }
        }
    }
}

// Stand-in for the Unity engine: Time (advanced by the frame loop).
namespace UnityEngine
{
    public static class Time
    {
        private static float m_timeScale = 1f;

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        internal static float fixedTime { get; set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Unlike Unity, where maximumDeltaTime is public and settable, this stub keeps it
        /// internal, so scripts cannot change the one-third-second cap.
        /// </summary>
        internal static float maximumDeltaTime { get; set; } = 1f / 3f;

        /// <summary>The engine's clock: the unscaled time of the frames run so far.</summary>
        public static float realtimeSinceStartup { get; internal set; }

        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get => m_timeScale;
            set => m_timeScale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = realtimeSinceStartup = 0f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
            m_timeScale = 1f;
        }
    }
}

// Stand-in for the Unity engine: QualitySettings and its enums (settings kept as state).
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int level = 5;

        /// <summary>The quality levels of a new project's settings.</summary>
        public static string[] names { get; internal set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            // Only the stored index changes here. The other properties keep their values, and
            // applyExpensiveChanges is ignored. Unity, by contrast, switches to that level's
            // settings, such as shadows, anti-aliasing and vSyncCount.
            level = System.Math.Clamp(index, 0, names.Length - 1);
        }

        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }

        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

        public static float shadowDistance { get; set; } = 150f;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static ShadowmaskMode shadowmaskMode { get; set; } = ShadowmaskMode.DistanceShadowmask;

        public static int shadowCascades { get; set; } = 4;

        public static float lodBias { get; set; } = 2f;
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    public enum ShadowmaskMode
    {
        Shadowmask = 0,
        DistanceShadowmask = 1
    }
}

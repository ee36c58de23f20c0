// Stand-in for the Unity engine: Screen, Resolution, FullScreenMode, Cursor (settings kept as state).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public static class Screen
    {
        private static Resolution[] m_resolutions = { new Resolution { width = 1920, height = 1080, refreshRate = 60 } };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The display's modes, smallest first (the host may set them).</summary>
        public static Resolution[] resolutions
        {
            get => (Resolution[])m_resolutions.Clone();
            internal set => m_resolutions = value;
        }

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = m_resolutions[m_resolutions.Length - 1].refreshRate };

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}

// Stand-in for the Unity engine: Screen, Resolution, FullScreenMode, Cursor (settings kept as state; the screen's mode
// and resolution also kept between runs, in a file under the data folder).
using System;
using System.IO;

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
        /// <summary>The file, under the data folder, that keeps the screen's mode and resolution for the next run.</summary>
        private const string SettingsFile = "ScreenSettings.txt";

        private static Resolution[] m_resolutions = { new Resolution { width = 1920, height = 1080, refreshRate = 60 } };

        private static FullScreenMode m_fullScreenMode = FullScreenMode.FullScreenWindow;

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode
        {
            get => m_fullScreenMode;
            set
            {
                m_fullScreenMode = value;
                Save();
            }
        }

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

        /// <summary>A new run: a full-screen window at 1920 x 1080.</summary>
        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            m_fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        /// <summary>The mode and resolution that the last run in the data folder left, if any.</summary>
        internal static void Load()
        {
            string path = Path.Combine(Application.persistentDataPath, SettingsFile);
            if (File.Exists(path))
            {
                string[] values = File.ReadAllLines(path);
                width = int.Parse(values[0]);
                height = int.Parse(values[1]);
                m_fullScreenMode = Enum.Parse<FullScreenMode>(values[2]);
            }
        }

        private static void Save()
        {
            if (Application.persistentDataPath.Length > 0)
            {
                File.WriteAllLines(Path.Combine(Application.persistentDataPath, SettingsFile), new[] { width.ToString(), height.ToString(), m_fullScreenMode.ToString() });
            }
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

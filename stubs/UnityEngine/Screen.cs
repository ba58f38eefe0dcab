// Stand-in for the Unity engine (UnityEngine.Screen, Resolution, FullScreenMode, QualitySettings): values only, no window.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static int w = 1920, h = 1080;
        static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static int width { get { return w; } }
        public static int height { get { return h; } }
        /// <summary>
        /// Always 96 in this stub, unlike Unity, which reports the display's DPI, or 0 when it
        /// cannot be read.
        /// </summary>
        public static float dpi { get { return 96f; } }

        public static Resolution currentResolution { get { return new Resolution { width = w, height = h, refreshRate = 60 }; } }

        public static Resolution[] resolutions
        {
            get
            {
                int[,] sizes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 }, { 2560, 1440 } };
                Resolution[] r = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 };
                return r;
            }
        }

        public static bool fullScreen
        {
            get { return mode != FullScreenMode.Windowed; }
            set { mode = value ? (mode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : mode) : FullScreenMode.Windowed; }
        }

        public static FullScreenMode fullScreenMode { get { return mode; } set { mode = value; } }

        /// <summary>
        /// Width and height change at once here, whereas Unity applies a resolution switch at the
        /// end of the current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { w = width; h = height; mode = fullscreenMode; }

        internal static void Reset() { w = 1920; h = 1080; mode = FullScreenMode.FullScreenWindow; }
    }

    public static class QualitySettings
    {
        static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level = 5;

        public static int vSyncCount = 1;
        public static int antiAliasing;

        public static string[] names { get { return (string[])levelNames.Clone(); } }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, levelNames.Length - 1); }

        internal static void Reset() { level = 5; vSyncCount = 1; antiAliasing = 0; }
    }
}

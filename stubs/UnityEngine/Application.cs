// Stand-in for the Unity engine (UnityEngine.Application): data folder under the working directory, Quit/OpenURL recorded.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        /// <summary>Set by Quit(); the host ends its loop when it sees it.</summary>
        public static bool quitRequested;
        /// <summary>The last URL passed to OpenURL (nothing is opened).</summary>
        public static string lastOpenedURL;

        public static bool runInBackground;
        public static int targetFrameRate = -1;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>&lt;current directory&gt;/GameData, created on first use.</summary>
        public static string dataPath
        {
            get
            {
                string p = Path.Combine(Directory.GetCurrentDirectory(), "GameData");
                if (!Directory.Exists(p)) Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string persistentDataPath { get { return dataPath; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// A fixed string here, unlike Unity, which returns the version set in the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        /// <summary>
        /// Always LinuxPlayer here, whatever system the host runs on, where Unity reports the
        /// platform it is really running on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            EngineLoop.SendApplicationQuit();
        }

        public static void OpenURL(string url) { lastOpenedURL = url; }

        internal static void Log(string message, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb != null) cb(message, stackTrace ?? "", type);
        }

        internal static void Reset()
        {
            quitRequested = false;
            lastOpenedURL = null;
            runInBackground = false;
            targetFrameRate = -1;
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }
}

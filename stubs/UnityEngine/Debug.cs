// Stand-in for the Unity engine (UnityEngine.Debug): Log to stdout, errors to stderr, no drawing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Fixed true here; Unity gives false in release players.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(LogType type, string text, string stack)
        {
            if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(text);
            else Console.Error.WriteLine(text);
            Application.Log(text, stack, type);
        }

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        /// <summary>
        /// Context is ignored here; Unity uses it to highlight the object when the Editor message
        /// is selected.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString()); Console.Error.WriteLine(exception.StackTrace); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message), null); }

        /// <summary>
        /// Draws nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}

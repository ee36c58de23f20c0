// Stand-in for the Unity engine: Debug (log to the console and to Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => false;

        public static void Log(object message) => Application.Log(LogType.Log, message, null);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Application.Log(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Application.Log(LogType.Error, message, null);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Application.Log(LogType.Assert, "Assertion failed", null);
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Application.Log(LogType.Assert, message, null);
            }
        }
    }
}

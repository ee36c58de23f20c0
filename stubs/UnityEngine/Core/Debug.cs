// Stand-in for the Unity engine: Debug (log to the console and to Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Application.Log(LogType.Log, message, null);
        public static void LogError(object message) => Application.Log(LogType.Error, message, null);
        public static void LogException(Exception exception) => Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

        /// <summary>As the engine logs an exception thrown in a script message: with the object it was sent to.</summary>
        internal static void LogException(Exception exception, Object context) =>
            Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message + " (in " + context.name + ")", exception.StackTrace);
    }
}

// Stand-in for the Unity engine: Application (paths, platform, quit, log callback).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static readonly Dictionary<LogType, StackTraceLogType> stackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get; internal set; } = "";

        public static string streamingAssetsPath { get; internal set; } = "";

        public static bool isPlaying => true;

        public static bool isFocused { get; internal set; } = true;

        /// <summary>
        /// This stub always reports LinuxPlayer, whatever system it runs on, while Unity reports
        /// the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Set once Quit ran: the host stops its frame loop.</summary>
        internal static bool quitRequested;

        internal static int exitCode;

        /// <summary>Quits as the engine does: OnApplicationQuit to every behaviour and the objects torn down at the end of the frame; the host then stops.</summary>
        public static void Quit(int exitCode)
        {
            // Only this overload exists in this stub, while Unity also has a Quit() that takes no
            // exit code.
            if (quitRequested)
            {
                return;
            }
            quitRequested = true;
            Application.exitCode = exitCode;
            Engine.QuitRequestedNow();
        }

        public static StackTraceLogType GetStackTraceLogType(LogType logType) =>
            stackTraceLogTypes.TryGetValue(logType, out StackTraceLogType value) ? value : StackTraceLogType.ScriptOnly;

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            stackTraceLogTypes[logType] = stackTraceType;
        }

        /// <summary>Writes a log line to the console (errors to stderr) and raises logMessageReceived.</summary>
        internal static void Log(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (stackTrace == null)
            {
                stackTrace = GetStackTraceLogType(type) == StackTraceLogType.None ? "" : Environment.StackTrace;
            }
            if (Engine.LogToConsole)
            {
                if (type == LogType.Log)
                {
                    Console.Out.WriteLine(text);
                }
                else
                {
                    Console.Error.WriteLine(type + ": " + text);
                    if (type == LogType.Exception)
                    {
                        Console.Error.WriteLine(stackTrace);
                    }
                }
            }
            logMessageReceived?.Invoke(text, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            stackTraceLogTypes.Clear();
            quitRequested = false;
            exitCode = 0;
            isFocused = true;
            targetFrameRate = -1;
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }
}

// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// Debug logging to the console, raised through Application.logMessageReceived as Unity does.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) =>
            Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

        private static void Write(LogType type, object message) =>
            Application.Raise(message == null ? "Null" : message.ToString(), Environment.StackTrace, type);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug message (the Host's Reset removes the subscribers).</summary>
        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;

        internal static void ClearLogSubscribers() => logMessageReceived = null;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Log)
            {
                Console.WriteLine(condition);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
            }
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}

// Stand-in for Unity's Debug: writes to the console (standard error, so the host's screen output stays clean).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged, for the host to read; a test may clear it.</summary>
        public static readonly System.Collections.Concurrent.ConcurrentQueue<string> Lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
        public static bool Quiet;
        static void Write(string level, object message)
        {
            Application.RaiseLog(message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString(), (message as Exception)?.StackTrace ?? "",
                level == "Error: " ? LogType.Error : level == "Exception: " ? LogType.Exception : level == "Warning: " ? LogType.Warning : level == "Assert: " ? LogType.Assert : LogType.Log);
            var line = level + message;
            Lines.Enqueue(line);
            while (Lines.Count > 2000) Lines.TryDequeue(out _);
            if (!Quiet) Console.Error.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context is ignored here, unlike Unity, which links the message to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
        public static void LogException(Exception e, Object context) => Write("Exception: ", e);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) Write("Assert: ", "failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assert: ", message); }
        /// <summary>
        /// Draws nothing here, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void Break() { }
        /// <summary>
        /// Always true here, unlike Unity, where it is false outside development builds.
        /// </summary>
        public static bool isDebugBuild => true;
    }
}

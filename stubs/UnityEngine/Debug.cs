// Stand-in for the Unity engine (UnityEngine): logging to the console; drawing is a no-op. Not the real engine.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>Log lines go to Console.Out ("[Error] ", "[Warning] ", "[Exception] " prefixes) and to Application.logMessageReceived.</summary>
    public static class Debug
    {
        /// <summary>Host switch: false silences Log and LogWarning output (errors are always written).</summary>
        public static bool logEnabled = true;

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// This overload and the other context overloads ignore the context here; Unity attaches it
        /// to the console entry.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception);
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (logEnabled || type == LogType.Error || type == LogType.Exception)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                Console.Out.WriteLine(prefix + text);
            }
            Application.RaiseLog(text, type);
        }

        /// <summary>
        /// All DrawLine and DrawRay overloads do nothing in this stub, while Unity draws the line
        /// in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }
    }
}

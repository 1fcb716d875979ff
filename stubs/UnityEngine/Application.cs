// Stand-in for the Unity engine (UnityEngine): application info, URLs, quit, log events. Not the real engine.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        static string s_PersistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every Debug log line (host: subscribe to catch errors).</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Set by Quit(); the host reads it.</summary>
        public static bool quitRequested;

        /// <summary>Folder of saved data; default ./persistent, settable by the host, created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Path.Combine(Environment.CurrentDirectory, "persistent");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>Prints "OpenURL: url".</summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        internal static void RaiseLog(string text, LogType type)
        {
            logMessageReceived?.Invoke(text, "", type);
        }
    }
}

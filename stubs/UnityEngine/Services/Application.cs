// Stand-in for UnityEngine (Unity engine): Application, the program's paths, version and quitting.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string dataPath;

        public static event LogCallback logMessageReceived;
        public static event Func<bool> wantsToQuit;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0"; } }
        // The env var UNITY_PERSISTENT_DATA_PATH, else a folder under the user's data folder; created on first use.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(env))
                    {
                        string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "unity-stand-in");
                        env = Path.Combine(root, "unity-stand-in");
                    }
                    Directory.CreateDirectory(env);
                    dataPath = env;
                }
                return dataPath;
            }
        }

        internal static bool quitRequested;

        // Stops the player loop after the running frame, unless a wantsToQuit handler answers false.
        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            quitRequested = true;
        }

        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }

        internal static void ResetPaths() { dataPath = null; }
    }
}

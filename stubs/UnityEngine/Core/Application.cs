// Stand-in for UnityEngine.Application (the engine is not available here): paths from settings,
// scene loading through the loader registered on Engine, OpenURL and Quit recorded on Engine.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42, Hungarian = 18
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        private static string s_persistentDataPath;
        private static string s_root;

        /// <summary>The folder holding Assets/: the GAME_ROOT setting, else the first folder up from here that has one.</summary>
        internal static string Root
        {
            get
            {
                if (s_root != null) { return s_root; }
                s_root = Environment.GetEnvironmentVariable("GAME_ROOT");
                foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
                {
                    for (DirectoryInfo d = new DirectoryInfo(start); s_root == null && d != null; d = d.Parent)
                    {
                        if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) { s_root = d.FullName; }
                    }
                }
                return s_root ?? (s_root = Environment.CurrentDirectory);
            }
        }

        /// <summary>The PERSISTENT_DATA_PATH setting (or what the host sets), else "persistent" under the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "persistent");
                }
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            // Unity's persistentDataPath is read-only. This setter lets a host point it elsewhere,
            // and the getter then creates that folder on each read.
            set { s_persistentDataPath = value; }
        }

        public static string dataPath { get { return Path.Combine(Root, "Assets"); } }
        public static string streamingAssetsPath { get { return Path.Combine(Root, "Assets", "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
        /// <summary>
        /// These are fixed values: a Linux player outside the editor and not mobile, whatever
        /// machine runs it. Unity reports the real platform instead.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) { handler(condition, stackTrace, type); }
        }

        public static void LoadLevelAdditive(string name) { Engine.QueueLoad(name); }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Engine.QueueLoad(levelName); }

        /// <summary>
        /// Unlike Unity, no browser is opened here: the URL is only recorded on Engine and logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            Engine.LastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Engine.Quit();
        }
    }
}

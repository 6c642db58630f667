// Stand-in for the Unity engine (UnityEngine): Application (data path, platform, quit, log callback) and its enums.
using System;
using System.IO;

namespace UnityEngine
{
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
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6,
        Czech = 7, Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13,
        French = 14, German = 15, Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18, Icelandic = 19,
        Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31,
        Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38,
        Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath;

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb == null) return;
            try { cb(condition, stackTrace, type); }
            catch (Exception e) { System.Console.Error.WriteLine("Exception in logMessageReceived handler: " + e); }
        }

        internal static void ClearEvents() { logMessageReceived = null; }

        /// <summary>GAME_DATA_DIR if set, else a folder under the user's local data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                string path;
                if (!string.IsNullOrEmpty(env)) path = Path.GetFullPath(env);
                else
                {
                    if (s_DataPath == null)
                    {
                        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        if (string.IsNullOrEmpty(local)) local = Path.GetTempPath();
                        s_DataPath = Path.Combine(local, "UnityStandIn", identifier);
                    }
                    path = s_DataPath;
                }
                try { Directory.CreateDirectory(path); } catch (Exception) { }
                return path;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                string p = Path.Combine(persistentDataPath, "cache");
                try { Directory.CreateDirectory(p); } catch (Exception) { }
                return p;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>
        /// The platform is always Android, and isMobilePlatform and isFocused are always true,
        /// whatever the host; Unity reports the platform and focus the player actually has.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Version, identifier, product and company names are fixed strings here; Unity takes them
        /// from the build's player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static string identifier { get { return "com.Company.ProductName"; } }
        [Obsolete("use identifier")]
        public static string bundleIdentifier { get { return identifier; } }
        public static string productName { get { return "ProductName"; } }
        public static string companyName { get { return "Company"; } }
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Reachability the host set through EngineLoop (default: local area network).</summary>
        public static NetworkReachability internetReachability { get { return EngineLoop.s_Reachability; } }

        /// <summary>GAME_LANGUAGE (a SystemLanguage name) if set, else English, so runs repeat on any machine.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_LANGUAGE");
                SystemLanguage lang;
                if (!string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out lang)) return lang;
                return SystemLanguage.English;
            }
        }

        public static void OpenURL(string url)
        {
            // Only a log line is written; Unity opens the URL with the system's handler.
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineLoop.QuitApplication();
        }

        [Obsolete("use SceneManager.LoadScene")]
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        [Obsolete("use SceneManager.LoadScene")]
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        [Obsolete("use SceneManager.GetActiveScene().name")]
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        [Obsolete("use SceneManager.GetActiveScene().buildIndex")]
        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
    }
}

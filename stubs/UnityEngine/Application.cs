// Stand-in for the Unity engine's Application, Time, Screen, Debug and GL. The paths and the
// platform have setters here that Unity has not: the host part and the tests set them.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Every Debug call ends in Application.Log, which prints to the console, prefixing the log
    /// type except for plain messages, and then raises logMessageReceived. Time moves only when
    /// Advance is called with a frame's step, and Reset sets it back to zero. The default paths
    /// chain from the project folder named in the assembly metadata, or else from the working
    /// directory.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, FlashPlayer = 1001,
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum UserAuthorization { WebCam = 1 }

    public static class Application
    {
        static string s_DataPath, s_StreamingAssetsPath, s_PersistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsEditor;

        public static bool isEditor
        {
            get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; }
        }

        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }

        /// <summary>The project's Assets folder unless set.</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? Path.Combine(ProjectFolder(), "Assets"); }
            set { s_DataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); }
            set { s_StreamingAssetsPath = value; }
        }

        /// <summary>Under the user's home unless set; made on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Game");
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_PersistentDataPath = value; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        static UserAuthorization s_Authorized;

        /// <summary>The user's answer to a permission prompt (set here, not in Unity): yes unless set.</summary>
        public static bool userGrantsAuthorization { get; set; } = true;

        /// <summary>The prompt is answered at once with userGrantsAuthorization.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            s_Authorized = userGrantsAuthorization ? s_Authorized | mode : s_Authorized & ~mode;
            return new AsyncOperation { isDone = true };
        }

        public static bool HasUserAuthorization(UserAuthorization mode) { return (s_Authorized & mode) == mode; }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Unity ignores Quit in the Editor; here it logs and sets EngineLoop.QuitRequested on
            // every platform, the editor ones included.
            EngineLoop.QuitRequested = true;
        }

        static string ProjectFolder()
        {
            foreach (var meta in typeof(Application).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
                if (meta.Key == "ProjectFolder") return meta.Value;
            return Directory.GetCurrentDirectory();
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Time
    {
        /// <summary>
        /// realtimeSinceStartup counts from the moment this class is initialized, not from startup
        /// as in Unity.
        /// </summary>
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = 0;
            frameCount = 0;
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(Convert.ToString(message), null, LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Application.Log(Convert.ToString(message), null, LogType.Warning); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Application.Log(Convert.ToString(message), null, LogType.Error); }
        public static void LogException(Exception e) { Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception); }
    }

    /// <summary>Nothing is drawn.</summary>
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}

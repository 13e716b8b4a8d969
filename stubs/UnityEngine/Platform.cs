// Stand-in for the Unity engine: Application, Screen, SystemInfo, Debug and GL, with the host's settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

    public static class Application
    {
        static string persistent, cache;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string companyName { get { return "DefaultCompany"; } }
        public static string productName { get { return "HiARPlayer"; } }
        public static string bundleIdentifier { get { return "com.Company.ProductName"; } }
        public static string unityVersion { get { return "5.4.0f3"; } }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>
        /// Settable here, and read from an environment variable or a temporary folder that is
        /// created on each read; Unity's is read-only and built from the company and product names.
        /// </summary>
        public static string persistentDataPath
        {
            get { return Folder(ref persistent, "UNITY_PERSISTENT_DATA_PATH", "unity-persistent"); }
            set { persistent = value; }
        }

        public static string temporaryCachePath
        {
            get { return Folder(ref cache, "UNITY_TEMPORARY_CACHE_PATH", "unity-cache"); }
            set { cache = value; }
        }

        static string Folder(ref string path, string variable, string name)
        {
            if (path == null)
            {
                path = Environment.GetEnvironmentVariable(variable);
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), name);
            }
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message); }
        /// <summary>
        /// Prints exactly as Log does here, with no error marking, unlike Unity's error log entry.
        /// </summary>
        public static void LogError(object message) { Write(message); }

        // Finalizers may log while the process exits, after the console is closed.
        static void Write(object message) { try { Console.WriteLine(message); } catch (Exception) { } }
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
        /// <summary>
        /// Does nothing here, whereas Unity calls the native callback on its render thread.
        /// </summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }
}

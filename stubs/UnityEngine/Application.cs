// Stand-in for the engine's UnityEngine.Application, Screen and SystemInfo (values the host set, or this machine's).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Answers application, screen and device queries from values EngineHost holds or from this
    /// machine.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static string bundleIdentifier
        {
            get { return EngineHost.BundleIdentifier; }
        }

        public static string version
        {
            get { return EngineHost.Version; }
        }

        public static string persistentDataPath
        {
            get { return EngineHost.DataPath; }
        }

        public static bool isPlaying
        {
            // Unlike Unity, whose built player always answers true, this is false before the first
            // host frame and after quit.
            get { return Time.frameCount > 0 && !EngineHost.HasQuit; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isLoadingLevel
        {
            get { return EngineHost.IsLoading; }
        }

        public static bool isShowingSplashScreen
        {
            get { return false; }
        }

        public static int targetFrameRate { get; set; } = -1;

        // the desktop player of this machine's system
        public static RuntimePlatform platform
        {
            get
            {
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
                    : RuntimePlatform.LinuxPlayer;
            }
        }

        public static NetworkReachability internetReachability
        {
            // the servers this player talks to are on this machine (loopback counts as a network here)
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>
        /// Only logs the address, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineHost.RequestQuit();
        }

        // this player has no advertising identifier to give
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            return false;
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return EngineHost.ScreenWidth; }
        }

        public static int height
        {
            get { return EngineHost.ScreenHeight; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return "PC"; }
        }

        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static int systemMemorySize
        {
            get
            {
                // MemTotal of this machine in megabytes where the system tells it
                var line = File.Exists("/proc/meminfo") ? File.ReadAllLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:")) : null;
                // Gives 0 where /proc/meminfo is missing, as on Windows and macOS, unlike Unity,
                // which reports memory everywhere; a MemTotal of 16384000 kB gives 16000.
                return line == null ? 0 : (int)(long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
            }
        }
    }
}

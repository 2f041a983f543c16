// Stand-in for UnityEngine (engine core): Application, RuntimePlatform, Screen, SystemInfo and QualitySettings.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        LinuxEditor = 16,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        internal static readonly string DefaultDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");

        // Set by the host (Unity's is read-only).
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        // Set by the host or a test; PlayerPrefs follow it.
        public static string persistentDataPath { get; set; } = DefaultDataPath;

        public static bool isPlaying
        {
            get { return true; }
        }

        // True when the host runs the game as the editor's play mode (--platform OSXEditor, WindowsEditor or LinuxEditor).
        public static bool isEditor
        {
            get { return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor; }
        }

        public static string version { get; set; } = "1.0";

        public static string identifier { get; set; } = "com.Company.ProductName";

        public static string bundleIdentifier
        {
            get { return identifier; }
        }

        public static int targetFrameRate { get; set; } = -1;

        // Sends OnApplicationQuit, saves PlayerPrefs and raises EngineHost.QuitRequested for the host.
        public static void Quit()
        {
            if (EngineHost.QuitRequested)
                return;
            EngineHost.QuitRequested = true;
            EngineLoop.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // EngineHost.ForcedReachability when the host or a test set it; else whether a network interface of the machine is up.
        public static NetworkReachability internetReachability
        {
            get
            {
                if (EngineHost.ForcedReachability.HasValue)
                    return EngineHost.ForcedReachability.Value;
                try
                {
                    return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                }
                catch (System.Net.NetworkInformation.NetworkInformationException)
                {
                    return NetworkReachability.NotReachable;
                }
            }
        }

        // Records the URL for the host (EngineHost.LastOpenedURL).
        public static void OpenURL(string url)
        {
            EngineHost.LastOpenedURL = url;
        }

        internal static void Reset()
        {
            platform = RuntimePlatform.Android;
            persistentDataPath = DefaultDataPath;
            targetFrameRate = -1;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1024;

        public static int height { get; set; } = 768;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static string processorType { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();
    }

    public static class QualitySettings
    {
        private static int s_Level = 5;

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = index;
        }
    }
}

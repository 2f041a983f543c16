// Stand-in for UnityEngine (engine core): EngineHost, the hooks through which the host (or a test) does Unity's part. Not Unity API.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Raised by Application.Quit (or set by the host); the host stops its loop.
        public static bool QuitRequested { get; set; }

        // The last URL given to Application.OpenURL.
        public static string LastOpenedURL { get; set; }

        // Set by the host or a test: the network the device reports (Application.internetReachability); null asks the machine.
        // A reboot of the game (Reset) keeps it, as a device keeps its network.
        public static NetworkReachability? ForcedReachability { get; set; }

        // Every Debug message; LogToConsole also writes them (Log to stdout, the others to stderr with their type).
        public static event Action<LogType, string> Logged;

        public static bool LogToConsole { get; set; } = true;

        // Where Resources.Load reads text assets; AppContext.BaseDirectory + "Resources" unless set.
        public static string ResourcesFolder
        {
            get { return Resources.Folder; }
            set { Resources.Folder = value; }
        }

        // One frame: Time advances (deltaTime = dt * timeScale), then Start for new components, due Invokes, Update,
        // coroutines (null, WaitForSeconds, finished Coroutine), LateUpdate, WaitForEndOfFrame coroutines, due Destroys,
        // and a pending scene load. Components run in creation order.
        public static void Frame(float deltaSeconds)
        {
            EngineLoop.Frame(deltaSeconds);
        }

        // A scene for SceneManager.LoadScene; its build index is the registration order. The builder runs in loading
        // mode: what it creates gets Awake and OnEnable (in creation order) only after it returns.
        public static void RegisterScene(string name, Action builder)
        {
            SceneManager.Register(name, builder);
        }

        // A prefab for Resources.Load(resourcesPath): built once, on first load, as an asset (no messages, not found by
        // Find/FindObjectOfType, kept across scene loads) under a root named after the last path part.
        public static void RegisterPrefab(string resourcesPath, Action<GameObject> build)
        {
            Resources.RegisterPrefab(resourcesPath, build);
        }

        // OnApplicationPause(paused) to every awake component on an active object; pausing saves PlayerPrefs.
        public static void SendApplicationPause(bool paused)
        {
            EngineLoop.Broadcast("OnApplicationPause", paused);
            if (paused)
                PlayerPrefs.Save();
        }

        // The live root objects (DontDestroyOnLoad ones included, HideInHierarchy ones left out), in creation order.
        public static List<GameObject> LiveRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.objects)
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && (go.hideFlags & HideFlags.HideInHierarchy) == 0)
                    roots.Add(go);
            }
            return roots;
        }

        // Destroys everything (OnDisable/OnDestroy are sent), forgets scenes, prefabs and unsaved PlayerPrefs, and puts
        // Time, Application (platform, persistentDataPath) and Screen back to their defaults.
        public static void Reset()
        {
            EngineLoop.Reset();
            Resources.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Time.Reset();
            Application.Reset();
            Screen.width = 1024;
            Screen.height = 768;
            QuitRequested = false;
            LastOpenedURL = null;
        }

        internal static void WriteLog(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Action<LogType, string> handler = Logged;
            if (handler != null)
                handler(type, text);
            if (!LogToConsole)
                return;
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine(text);
                    break;
                default:
                    Console.Error.WriteLine(type + ": " + text);
                    break;
            }
        }
    }
}

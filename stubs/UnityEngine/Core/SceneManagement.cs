// Stand-in for UnityEngine.SceneManagement: SceneManager.LoadScene builds a scene registered by the host at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string m_Name;
        private readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex)
        {
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public string name
        {
            get { return m_Name; }
        }

        public int buildIndex
        {
            get { return m_BuildIndex; }
        }
    }

    public static class SceneManager
    {
        private static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        private static Scene s_Active = new Scene("", -1);
        private static int s_Pending = -1;

        // The scene is replaced at the end of the current frame (EngineHost.Frame), as in Unity.
        public static void LoadScene(string sceneName)
        {
            // Only an exact registered name matches here; Unity's LoadScene also accepts the
            // scene's path.
            int index = s_Scenes.FindIndex(s => s.Key == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (EngineHost.RegisterScene).");
                return;
            }
            s_Pending = index;
        }

        public static Scene GetActiveScene()
        {
            return s_Active;
        }

        internal static void Register(string name, Action builder)
        {
            int index = s_Scenes.FindIndex(s => s.Key == name);
            KeyValuePair<string, Action> entry = new KeyValuePair<string, Action>(name, builder);
            if (index < 0)
                s_Scenes.Add(entry);
            else
                s_Scenes[index] = entry;
        }

        internal static void LoadPending()
        {
            if (s_Pending < 0)
                return;
            int index = s_Pending;
            s_Pending = -1;
            s_Active = new Scene(s_Scenes[index].Key, index);
            EngineLoop.LoadScene(s_Scenes[index].Key, index, s_Scenes[index].Value);
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Active = new Scene("", -1);
            s_Pending = -1;
        }
    }
}

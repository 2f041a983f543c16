// Stand-in for UnityEngine (engine core): Resources (text assets from files, prefabs from the host's registry, blank art) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Only these three extensions are searched, in this order; Unity also imports other text
        /// files, such as .xml, .csv and .yaml, as TextAssets.
        /// </summary>
        private static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes" };
        private static readonly Dictionary<string, Action<GameObject>> s_PrefabBuilders = new Dictionary<string, Action<GameObject>>();
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<(string, Type), Object> s_Assets = new Dictionary<(string, Type), Object>();

        // The folder the text assets are read from (EngineHost.ResourcesFolder).
        internal static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        // A prefab if one is registered, else a text asset if its file exists; other Object types get a blank
        // placeholder (one per path and type); null when nothing fits, as in Unity.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || systemTypeInstance == null)
                return null;
            Type type = systemTypeInstance;
            path = path.Replace('\\', '/').Trim('/');
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = LoadPrefab(path);
                if (prefab != null)
                    return type.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(type);
                if (typeof(Component).IsAssignableFrom(type))
                    return null;
            }
            Object cached;
            if (s_Assets.TryGetValue((path, type), out cached))
                return cached;
            Object asset = null;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                asset = LoadText(path);
            else if (typeof(Object).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                asset = (Object)Activator.CreateInstance(type);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
            }
            if (asset != null)
                s_Assets[(path, type)] = asset;
            return asset;
        }

        private static TextAsset LoadText(string path)
        {
            foreach (string ext in s_TextExtensions)
            {
                string file = Path.Combine(Folder, path + ext);
                if (File.Exists(file))
                    return new TextAsset(File.ReadAllBytes(file)) { name = path.Substring(path.LastIndexOf('/') + 1) };
            }
            return null;
        }

        private static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (s_Prefabs.TryGetValue(path, out prefab) && prefab != null)
                return prefab;
            Action<GameObject> build;
            if (!s_PrefabBuilders.TryGetValue(path, out build))
                return null;
            prefab = EngineLoop.BuildAsset(path.Substring(path.LastIndexOf('/') + 1), build);
            s_Prefabs[path] = prefab;
            return prefab;
        }

        internal static void RegisterPrefab(string path, Action<GameObject> build)
        {
            path = path.Replace('\\', '/').Trim('/');
            s_PrefabBuilders[path] = build;
            s_Prefabs.Remove(path);
        }

        internal static void Reset()
        {
            foreach (GameObject prefab in s_Prefabs.Values)
                MarkDestroyed(prefab);
            s_PrefabBuilders.Clear();
            s_Prefabs.Clear();
            s_Assets.Clear();
        }

        private static void MarkDestroyed(GameObject go)
        {
            if ((object)go == null)
                return;
            foreach (Transform child in go.m_Transform.m_Children)
                MarkDestroyed(child.m_GameObject);
            foreach (Component c in go.m_Components)
                c.m_Destroyed = true;
            go.m_Destroyed = true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace CityBuildersHost
{
	// Does Unity's part: the player loop, the scene and prefab registries, the start object and the commands.
	public static class GameHost
	{
		public const float FrameTime = 1f / 30f;

		public static bool QuitRequested
		{
			get { return EngineHost.QuitRequested; }
		}

		public static void Boot(string dataPath, string platform)
		{
			EngineHost.Reset();
			Application.persistentDataPath = string.IsNullOrEmpty(dataPath) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : dataPath;
			Directory.CreateDirectory(Application.persistentDataPath);
			if (!string.IsNullOrEmpty(platform))
				Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), platform);
			Scenes.Register();
			GameObject start = new GameObject("GameApplication");
			start.AddComponent<GameApplication>();
			Run(0.5f);
		}

		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
				EngineHost.Frame(FrameTime);
		}

		public static string Execute(string line)
		{
			string[] parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return null;
			try
			{
				return Commands.Run(parts[0], parts.Skip(1).ToArray());
			}
			catch (Exception e)
			{
				return "error: " + e.Message;
			}
		}

		// Fills the empty engine widget and art fields of the components under root with blank placeholders.
		public static void FillBlanks(GameObject root)
		{
			foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
							continue;
						if (field.GetValue(behaviour) as UnityEngine.Object != null)
							continue;
						UnityEngine.Object blank = Blank(field.FieldType, behaviour.gameObject, field.Name);
						if (blank != null)
							field.SetValue(behaviour, blank);
					}
				}
			}
		}

		private static UnityEngine.Object Blank(Type type, GameObject owner, string name)
		{
			if (type.Namespace == null || !type.Namespace.StartsWith("UnityEngine") || type == typeof(GameObject) || type == typeof(Camera) || type.IsAbstract)
				return null;
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject child = new GameObject(name, typeof(RectTransform));
				child.transform.SetParent(owner.transform, false);
				return child.AddComponent(type);
			}
			if (typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(type);
				asset.name = name;
				return asset;
			}
			return null;
		}

		// The live hierarchy with the texts shown.
		public static string Tree(string name)
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject root in EngineHost.LiveRoots())
			{
				if (name == null)
					Append(sb, root.transform, 0);
				else
				{
					Transform found = Find(root.transform, name);
					if (found != null)
						Append(sb, found, 0);
				}
			}
			return sb.ToString().TrimEnd();
		}

		private static Transform Find(Transform t, string name)
		{
			if (t.name == name)
				return t;
			foreach (Transform child in t)
			{
				Transform found = Find(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		private static void Append(StringBuilder sb, Transform t, int depth)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			sb.Append(' ', depth * 2).Append(t.name);
			Text text = t.GetComponent<Text>();
			if (text != null && !string.IsNullOrEmpty(text.text))
				sb.Append(" \"").Append(text.text.Replace("\n", " ")).Append('"');
			sb.AppendLine();
			foreach (Transform child in t)
				Append(sb, child, depth + 1);
		}
	}
}

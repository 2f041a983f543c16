using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CityBuildersHost
{
	// The scenes the game switches to and the Resources prefabs, built as Unity would load them.
	public static class Scenes
	{
		public static void Register()
		{
			Scene("MainMenu", MainMenuScene.Build);
			Scene("CitySelect", CitySelectScene.Build);
			Scene("CityView", CityViewScene.Build);
			MainMenuScene.RegisterPrefabs();
			CitySelectScene.RegisterPrefabs();
			CityViewScene.RegisterPrefabs();
			Components.Register();
		}

		// A scene: built in loading mode, then its empty widget and art fields get blank placeholders.
		public static void Scene(string name, Action build)
		{
			EngineHost.RegisterScene(name, () =>
			{
				HashSet<GameObject> before = new HashSet<GameObject>(EngineHost.LiveRoots());
				build();
				foreach (GameObject root in EngineHost.LiveRoots().Where(r => !before.Contains(r)).ToList())
					GameHost.FillBlanks(root);
			});
		}

		private static readonly Dictionary<string, Action<GameObject>> _builders = new Dictionary<string, Action<GameObject>>();

		public static void Prefab(string path, Action<GameObject> build)
		{
			_builders[path] = build;
			EngineHost.RegisterPrefab(path, root =>
			{
				build(root);
				GameHost.FillBlanks(root);
			});
		}

		// The prefab paths registered so far.
		public static IEnumerable<string> Registered
		{
			get { return _builders.Keys; }
		}

		// Adds to a prefab another part registered: more runs after its builder, before the blanks are filled.
		public static void Extend(string path, Action<GameObject> more)
		{
			Action<GameObject> first = _builders[path];
			Prefab(path, root => { first(root); more(root); });
		}

		// A child object under parent (a UI object gets a RectTransform).
		public static GameObject Child(GameObject parent, string name, bool ui = true)
		{
			GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent.transform, false);
			return go;
		}

		public static T Add<T>(GameObject parent, string name, bool ui = true) where T : Component
		{
			return Child(parent, name, ui).AddComponent<T>();
		}

		public static Camera MainCamera()
		{
			Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
			camera.gameObject.tag = "MainCamera";
			return camera;
		}
	}
}

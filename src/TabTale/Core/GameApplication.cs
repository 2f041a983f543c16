/*
 * Starts the game from one object that survives scene loads. Awake sets the static instance,
 * creates the module container and the scene manager, and adds a StrangeRoot component as the
 * first module. Start then switches to the first scene. GameSceneManager loads scenes through
 * Unity and raises SceneLoaded from a coroutine run on the owning behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
	// The start object: kept across scenes, it holds the modules (the strange root with the context) and switches scenes.
	public class GameApplication : MonoBehaviour
	{
		public const string FirstScene = "MainMenu";

		public static GameApplication Instance { get; private set; }

		public ModuleContainer ModuleContainer { get; private set; }

		public GameSceneManager SceneManager { get; private set; }

		protected virtual void Awake()
		{
			// The last instance to wake wins. OnDestroy clears the field only while it still
			// points here, so destroying an older instance does not unset a newer one.
			Instance = this;
			DontDestroyOnLoad(gameObject);
			ModuleContainer = new ModuleContainer();
			SceneManager = new GameSceneManager(this);
			// AddComponent runs StrangeRoot's Awake at once, which builds the context, before the
			// component is stored as a module.
			ModuleContainer.Add(gameObject.AddComponent<StrangeRoot>());
		}

		protected virtual void Start()
		{
			SceneManager.SwitchScene(FirstScene);
		}

		protected virtual void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}
	}

	public class ModuleContainer
	{
		private readonly List<object> _modules = new List<object>();

		public void Add(object module)
		{
			_modules.Add(module);
		}

		/// <summary>
		/// Returns the first module that is a T, in the order they were added, or null if none is;
		/// a later module of the same type is never reached.
		/// </summary>
		public T Get<T>() where T : class
		{
			foreach (object module in _modules)
			{
				T found = module as T;
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public class GameSceneManager
	{
		private readonly MonoBehaviour _owner;

		public event Action<string> SceneLoaded;

		public string CurrentScene { get; private set; }

		public GameSceneManager(MonoBehaviour owner)
		{
			_owner = owner;
		}

		public void SwitchScene(string sceneName)
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
			// The coroutine runs on the owner, so it stops if the owner is destroyed or its object
			// deactivated. GameApplication is kept across scenes, so its coroutines survive the
			// load.
			_owner.StartCoroutine(AnnounceWhenLoaded(sceneName));
		}

		private IEnumerator AnnounceWhenLoaded(string sceneName)
		{
			// LoadScene takes effect at the end of the frame.
			yield return null;
			// CurrentScene changes only after the yield, so until then it still names the previous
			// scene, or null before the first switch.
			CurrentScene = sceneName;
			if (SceneLoaded != null)
				SceneLoaded(sceneName);
		}
	}
}

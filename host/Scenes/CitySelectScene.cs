// The "CitySelect" scene (city windows, trash, top towns, the first-city hint), its two prefabs and the commands press and windows.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CityBuildersHost
{
	/// <summary>
	/// Builds the CitySelect scene's objects and wires them into one CitySelectController,
	/// registers the city window and top towns prefabs, and serves the press and windows commands.
	/// Build fills the controller's fields directly, and uses reflection for the private
	/// moreAppsButtonView and girlAnimator fields.
	/// </summary>
	public static class CitySelectScene
	{
		public const string CityButtonPrefab = "Prefabs/CitySelect/ChooseCityButtonView";
		public const string TopTownsPrefab = "Prefabs/CitySelect/TopTownsPopup";
		public const int Cities = 8;
		public const int TopTownButtons = 4;
		public const int TopTownScreenshots = 6;

		/// <summary>
		/// One light colour per city slot, indexed by city number, so the array must hold at least
		/// Cities (8) entries or Build's loop runs past its end.
		/// </summary>
		private static readonly Color32[] LightColors =
		{
			new Color32(160, 225, 130, 255), new Color32(170, 215, 240, 255), new Color32(240, 200, 150, 255), new Color32(200, 240, 160, 255),
			new Color32(220, 220, 220, 255), new Color32(250, 200, 220, 255), new Color32(230, 230, 150, 255), new Color32(190, 180, 240, 255)
		};

		public static void Build()
		{
			Scenes.MainCamera();
			Child(null, "EventSystem", false).AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
			CitySelectController controller = Child(null, "CitySelectController", false).AddComponent<CitySelectController>();

			GameObject canvas = Canvas("Canvas");
			RectTransform ui = (RectTransform)Child(canvas, "UIContainer").transform;
			controller.uiContainer = ui;
			// Background is the first child of UIContainer, so Unity UI draws it behind its later
			// siblings, and they get raycasts first; a tap that misses every other widget lands
			// here and calls CancelClick.
			Button cancel = Widget(ui.gameObject, "Background", controller.CancelClick);
			cancel.GetComponent<Image>().color = Color.clear;

			GameObject clouds = Child(ui.gameObject, "Clouds");
			for (int i = 0; i < 3; i++)
			{
				ChooseCityCloudView cloud = Child(clouds, "Cloud" + i).AddComponent<ChooseCityCloudView>();
				// The three clouds start at (-400,300), (0,240) and (400,180), with speeds 12, 16
				// and 20.
				cloud.transform.localPosition = new Vector3(-400 + 400 * i, 300 - 60 * i, 0);
				cloud.speed = 12 + 4 * i;
				cloud.maxDistance = 800;
				cloud.resetDistance = 1600;
			}
			clouds.SetActive(false);
			controller.cloudRootObj = clouds;

			GameObject cities = Child(ui.gameObject, "Cities");
			controller.cityButtonLocations = new RectTransform[Cities];
			controller.cityColors = new CitySelectController.CityColors[Cities];
			for (int i = 0; i < Cities; i++)
			{
				controller.cityButtonLocations[i] = (RectTransform)Child(cities, "City" + i).transform;
				// Two rows of four: x is -500, -167, 166 and 499 for i % 4 = 0..3, and y is 140
				// for cities 0-3 and -300 for cities 4-7.
				controller.cityButtonLocations[i].localPosition = new Vector3(-500 + 333 * (i % 4), i < 4 ? 140 : -300, 0);
				Color32 light = LightColors[i];
				controller.cityColors[i] = new CitySelectController.CityColors
				{
					light = light,
					dark = new Color32((byte)(light.r - 25), (byte)(light.g - 25), (byte)(light.b - 25), 255),
					defaultImage = new Sprite { name = "EmptyCity" + i }
				};
			}
			// These are the same paths that RegisterPrefabs passes to Scenes.Prefab.
			controller.chooseCityButtonPrefab = Resources.Load<GameObject>(CityButtonPrefab);
			controller.topTownPrefab = Resources.Load<GameObject>(TopTownsPrefab);

			controller.titleTrans = Image(ui.gameObject, "Title");
			controller.storeTrans = (RectTransform)Widget(ui.gameObject, "Store", controller.StoreClick).transform;
			Button moreApps = Widget(ui.gameObject, "MoreApps", controller.MoreAppsClick);
			controller.moreAppsTrans = (RectTransform)moreApps.transform;
			// moreAppsButtonView is a non-public instance field, so it is set through reflection;
			// GetField returns null and SetValue throws if the field is renamed.
			typeof(CitySelectController).GetField("moreAppsButtonView", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, moreApps.gameObject.AddComponent<MoreAppsButtonView>());
			controller.swappedTrans = Image(ui.gameObject, "Swapped");
			controller.trashTrans = (RectTransform)Widget(ui.gameObject, "Trash", controller.TrashClick).transform;
			controller.trashButtonImageUnselected = new Sprite { name = "TrashOff" };
			controller.trashButtonImageSelected = new Sprite { name = "TrashOn" };
			controller.trashTrans.GetComponent<Image>().sprite = controller.trashButtonImageUnselected;
			controller.topTownsTrans = (RectTransform)Widget(ui.gameObject, "TopTowns", controller.TopTownClick).transform;
			GameObject particles = Child(controller.topTownsTrans.gameObject, "TopTownsParticles");
			particles.AddComponent<ParticleSystem>();
			particles.AddComponent<ParticleSystemRenderer>();
			particles.SetActive(false);
			controller.topTownsParticlesObj = particles;
			controller.forParentsTrans = (RectTransform)Widget(ui.gameObject, "ForParents", controller.ForParentsClick).transform;
			Widget(ui.gameObject, "DemoCity", controller.SelectDemoCity);

			// Left empty here; CityViewCommands.Popups looks this canvas up by name and lists its
			// active children as popups.
			Canvas("PopupCanvas");

			GameObject tutorial = Canvas("TutorialCanvas");
			controller.tutorialMask = Child(tutorial, "TutorialMask").AddComponent<TutorialMask>();
			controller.tutorialMask.quad = Child(controller.tutorialMask.gameObject, "Quad", false);
			controller.tutorialMask.quad.AddComponent<MeshRenderer>();
			controller.tutorialHand = Child(tutorial, "TutorialHand").AddComponent<TutorialHand>();
			controller.tutorialHand.offset = Child(controller.tutorialHand.gameObject, "Offset").transform;
			controller.tutorialHand.hand = Child(controller.tutorialHand.offset.gameObject, "Hand");
			controller.tutorialHand.hand.AddComponent<Image>();
			controller.tutorialBubble = Child(tutorial, "TutorialBubble").AddComponent<TutorialBubble>();
			controller.tutorialBubble.normal = Child(controller.tutorialBubble.gameObject, "Bubble");
			controller.tutorialBubble.text = new[] { Child(controller.tutorialBubble.normal, "Text").AddComponent<Text>() };
			typeof(TutorialBubble).GetField("girlAnimator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller.tutorialBubble, Child(controller.tutorialBubble.gameObject, "Girl").AddComponent<Animator>());
		}

		public static void RegisterPrefabs()
		{
			// CityWindow returns its view, so it is wrapped in a lambda that drops the result;
			// BuildTopTowns returns nothing and is passed directly.
			Scenes.Prefab(CityButtonPrefab, root => CityWindow(root));
			Scenes.Prefab(TopTownsPrefab, BuildTopTowns);
			Commands.Add("press", Press);
			Commands.Add("windows", Windows);
		}

		// One city window: the picture (a saved screenshot or the empty-city image), the level badge or the lock, the trash button.
		private static ChooseCityButtonView CityWindow(GameObject go)
		{
			ChooseCityButtonView view = go.AddComponent<ChooseCityButtonView>();
			go.AddComponent<Image>();
			view.cityButton = go.AddComponent<Button>();
			GameObject root = Child(go, "Window");
			view.rootTransform = root.transform;
			view.defaultScreenshot = Child(root, "EmptyCity").AddComponent<Image>();
			view.cityScreenshot = Child(root, "Screenshot").AddComponent<RawImage>();
			view.lockImage = Child(root, "Lock").AddComponent<Image>();
			view.cityLevelIcon = Child(root, "LevelBadge").AddComponent<Image>();
			view.cityLevelText = Child(view.cityLevelIcon.gameObject, "Level").AddComponent<Text>();
			view.trashButton = Child(root, "TrashButton").AddComponent<Button>();
			view.trashButton.gameObject.AddComponent<Image>();
			return view;
		}

		// The top towns popup: four windows showing the first towns of the chart, and a close button.
		private static void BuildTopTowns(GameObject go)
		{
			TopTownsPopup popup = go.AddComponent<TopTownsPopup>();
			popup.fade = Child(go, "Fade").AddComponent<Image>();
			popup.fade.color = new Color(0, 0, 0, 0.6f);
			popup.background = Image(go, "Background");
			Child(popup.background.gameObject, "Title").AddComponent<Text>().text = "Top Towns";
			popup.topTowns = new List<Button>();
			for (int i = 0; i < TopTownButtons; i++)
			{
				GameObject town = Child(popup.background.gameObject, "TopTown" + (i + 1));
				ChooseCityButtonView view = CityWindow(town);
				// A top town window keeps only its screenshot picture; the empty image, lock,
				// trash button and level badge are hidden, and a Rank text is added.
				view.defaultScreenshot.gameObject.SetActive(false);
				view.lockImage.gameObject.SetActive(false);
				view.trashButton.gameObject.SetActive(false);
				view.cityLevelIcon.gameObject.SetActive(false);
				Child(town, "Rank").AddComponent<Text>().text = "#" + (i + 1);
				popup.topTowns.Add(view.cityButton);
			}
			popup.topTownScreenshots = new List<Texture>();
			for (int i = 0; i < TopTownScreenshots; i++)
				popup.topTownScreenshots.Add(new Texture2D(4, 4) { name = "TopTown" + i });
			popup.closeButton = (RectTransform)Widget(popup.background.gameObject, "Close", popup.CloseClick).transform;
		}

		// press <object> [child]: a tap on the first button at or under the active object of that name (and its child of
		// that name), on a canvas that takes taps (the topmost first); like a player's tap it does nothing while the
		// EventSystem is off or the button is disabled.
		private static string Press(string[] args)
		{
			if (args.Length == 0)
				return "press <object> [child]";
			Button button = Find(args);
			// Tap returns null on success, so a successful press gives no text.
			return button == null ? "no active button " + string.Join(" ", args) : Tap(button);
		}

		public static Button Find(params string[] args)
		{
			// For each live root, finds the first active object named args[0] (and then its first
			// active descendant named args[1], if given) and takes the first active Button at or
			// under it. Only buttons under a GraphicRaycaster are kept, and the one whose canvas
			// has the highest sortingOrder wins; OrderByDescending is stable, so ties keep the
			// LiveRoots order. At least one name must be passed, which Press checks.
			return EngineHost.LiveRoots().Select(r => FindActive(r.transform, args[0])).Select(t => t != null && args.Length > 1 ? FindActive(t, args[1]) : t)
				.Select(t => t == null ? null : t.GetComponentInChildren<Button>()).Where(b => b != null && b.GetComponentInParent<GraphicRaycaster>() != null)
				.OrderByDescending(b => b.GetComponentInParent<Canvas>().sortingOrder).FirstOrDefault();
		}

		public static string Tap(Button button)
		{
			// Mirrors a player's tap: with no active EventSystem, or a disabled or
			// non-interactable button, onClick is not invoked.
			if (EventSystem.current == null || !EventSystem.current.isActiveAndEnabled)
				return "input is off";
			if (!button.isActiveAndEnabled || !button.interactable)
				return button.name + " does not respond";
			button.onClick.Invoke();
			// Runs a tenth of a second of game time so the click's effects show before the command
			// answers.
			GameHost.Run(0.1f);
			return null;
		}

		/// <summary>
		/// Pre-order depth-first search that returns the first match by name; an inactive object
		/// returns null at once, so nothing under it is searched.
		/// </summary>
		private static Transform FindActive(Transform t, string name)
		{
			if (!t.gameObject.activeInHierarchy)
				return null;
			if (t.name == name)
				return t;
			foreach (Transform child in t)
			{
				Transform found = FindActive(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		// What the city and top town windows show.
		private static string Windows(string[] args)
		{
			StringBuilder sb = new StringBuilder();
			// FindObjectsOfType only returns objects on active GameObjects, and isActiveAndEnabled
			// also drops views whose component is disabled.
			foreach (ChooseCityButtonView view in Object.FindObjectsOfType<ChooseCityButtonView>().Where(v => v.isActiveAndEnabled))
			{
				// A view under one of the CityN locations is labelled with that location's name; a
				// top town window is labelled with its own name, such as TopTown1.
				sb.Append(view.transform.parent != null && view.transform.parent.name.StartsWith("City") ? view.transform.parent.name : view.name).Append(':');
				// A window scaled below half size is reported as still appearing.
				if (view.rootTransform.localScale.x < 0.5f)
					sb.Append(" (appearing)");
				if (view.cityScreenshot.gameObject.activeInHierarchy)
					sb.Append(" picture ").Append(view.cityScreenshot.texture == null ? "none" : string.IsNullOrEmpty(view.cityScreenshot.texture.name) ? "saved screenshot" : view.cityScreenshot.texture.name);
				if (view.defaultScreenshot.gameObject.activeInHierarchy)
					sb.Append(" empty");
				if (view.cityLevelIcon.gameObject.activeInHierarchy)
					sb.Append(" level ").Append(view.cityLevelText.text);
				if (view.lockImage.gameObject.activeInHierarchy)
					sb.Append(" locked");
				if (view.trashButton.gameObject.activeInHierarchy)
					sb.Append(" trash");
				sb.AppendLine();
			}
			// TrimEnd removes the newline after the last window.
			return sb.Length == 0 ? "no windows" : sb.ToString().TrimEnd();
		}

		private static GameObject Child(GameObject parent, string name, bool ui = true)
		{
			return Scenes.Child(parent, name, ui);
		}

		private static GameObject Canvas(string name)
		{
			GameObject go = Child(null, name);
			go.AddComponent<Canvas>();
			go.AddComponent<CanvasScaler>();
			go.AddComponent<GraphicRaycaster>();
			return go;
		}

		private static RectTransform Image(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<Image>();
			// The cast throws InvalidCastException if the child was given a plain Transform rather
			// than a RectTransform.
			return (RectTransform)go.transform;
		}

		private static Button Widget(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
		{
			// Each widget is an Image with a Button on the same object, so it gets the Image's
			// raycast target and the click listener.
			Button button = Image(parent, name).gameObject.AddComponent<Button>();
			button.onClick.AddListener(onClick);
			return button;
		}
	}
}

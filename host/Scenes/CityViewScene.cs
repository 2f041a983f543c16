// The "CityView" scene: the ground, the turning sky root with the camera on its rail, the city controller and its HUD and tool menu,
// the canvases.
using System.Collections.Generic;
using TabTale;
using TabTale.CameraControl;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CityBuildersHost
{
	public static class CityViewScene
	{
		// The tool buttons from left to right: the first is picked on a plain tap, the pickaxe is last.
		public static readonly GroundElementType[] Tools = { GroundElementType.ChocolateCube, GroundElementType.Candy, GroundElementType.PinkJuice,
			GroundElementType.SourStrip, GroundElementType.SodaBubbles, GroundElementType.ChocolateCoin, GroundElementType.SugarDust, GroundElementType.Destroy };

		public static void Build()
		{
			GameObject skyRoot = new GameObject("SkyRoot");
			CameraRail(skyRoot);
			GameObject sky = Scenes.Child(skyRoot, "SkyView", false);
			sky.transform.localPosition = new Vector3(0f, 9f, 6f);
			sky.AddComponent<BoxCollider>().size = new Vector3(20f, 10f, 0.1f);
			sky.AddComponent<SkyView>();

			GameObject groundObj = new GameObject("Ground");
			Ground ground = groundObj.AddComponent<Ground>();
			ground.superMeshMaterial = new Material(Shader.Find("Standard"));
			CityPrefabs.Set(ground, "tilePrefab", Resources.Load<GameObject>(CityPrefabs.Tile));

			// UI: a camera of its own (a pixel per unit), so screen points of HUD objects can be worked out.
			Camera uiCamera = Scenes.Add<Camera>(null, "UICamera", false);
			uiCamera.orthographic = true;
			uiCamera.orthographicSize = Screen.height / 2f;
			uiCamera.transform.position = new Vector3(0f, 0f, -100f);
			uiCamera.depth = 1f;
			Canvas canvas = Canvas("Canvas", uiCamera);
			Canvas popupCanvas = Canvas("PopupCanvas", uiCamera);
			popupCanvas.sortingOrder = 10;
			Canvas tutorialCanvas = Canvas("TutorialCanvas", uiCamera);
			tutorialCanvas.sortingOrder = 20;
			TutorialHand hand = Scenes.Add<TutorialHand>(tutorialCanvas.gameObject, "TutorialHand");
			hand.offset = Scenes.Child(hand.gameObject, "Offset").transform;
			hand.hand = Scenes.Child(hand.offset.gameObject, "Hand");
			GameObject eventSystem = new GameObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();
			// a 100-pixel pinch scrolls as far as a wheel turn of 1
			eventSystem.AddComponent<MultitouchInputModule>().factor = 100f;
			eventSystem.AddComponent<EditorInputModule>();

			GameObject menuObj = Scenes.Child(canvas.gameObject, "ElementsMenuView");
			menuObj.GetComponent<RectTransform>().localPosition = new Vector3(0f, -340f, 0f);
			GroundElementMenuView menu = menuObj.AddComponent<GroundElementMenuView>();
			RewardButtonView reward = RewardButton(canvas.gameObject, menuObj);
			menu.tutorialHand = hand;
			menu.drawer = Scenes.Child(menuObj, "Drawer");
			menu.recipeViewButtonObj = Scenes.Child(canvas.gameObject, "RecipeButton");
			menu.allButtonViews = new List<GroundElementMenuButtonView>();
			CityPrefabs.Set(menu, "rewardButtonView", reward);
			GameObject palette = CityPrefabs.Inactive(canvas.gameObject, "RecipePalette");
			CityPrefabs.Set(menu, "recipePaletteObj", palette);
			CityPrefabs.Set(menu, "formulaIngredientsObj", Scenes.Add<GridLayoutGroup>(palette, "FormulaIngredients").gameObject);
			CityPrefabs.Set(menu, "formulaResultObj", Scenes.Child(palette, "FormulaResult"));
			CityPrefabs.Set(menu, "getFreeImage", Scenes.Add<Image>(palette, "GetFree"));
			for (int i = 0; i < Tools.Length; i++)
			{
				GroundElementMenuButtonView button = Scenes.Add<GroundElementMenuButtonView>(menu.drawer, Tools[i].ToString());
				button.transform.localPosition = new Vector3(-350f + 100f * i, 0f, 0f);
				button.elementType = Tools[i];
				button.gameObject.AddComponent<Button>().onClick.AddListener(button.buttonClick);
				menu.allButtonViews.Add(button);
			}

			GameObject controllerObj = new GameObject("CityViewController");
			CityViewController controller = controllerObj.AddComponent<CityViewController>();
			controllerObj.AddComponent<ScreenIdle>();
			controllerObj.AddComponent<ScreenInertialDrag>();
			controller.skyRootTrans = skyRoot.transform;
			// it finds the cart under the sky root when it wakes
			CityCameraController cameraController = controllerObj.AddComponent<CityCameraController>();
			cameraController.tourCameraPrefab = Resources.Load<GameObject>("Host/TourCamera");
			cameraController.zoomStep = 0.15f;
			cameraController.superZoomStep = 0.05f;
			cameraController.superZoomFlexCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			controller.mainUICanvas = canvas;
			controller.rewardButtonView = reward;
			controller.tutorialHand = hand;
			controller.dailyTasksButton = Scenes.Add<DailyTasksButton>(canvas.gameObject, "DailyTasksButton");
			controller.girlRootObj = Scenes.Child(canvas.gameObject, "GirlRoot");
			Scenes.Add<Button>(canvas.gameObject, "BackButton").onClick.AddListener(controller.BackClick);

			SpriteContainer sprites = new GameObject("BuildingSpriteContainer").AddComponent<SpriteContainer>();
			foreach (string id in new[] { "001", "002", "003", "004", "005", "006", "007", "008", "009", "010", "011", "012", "013", "014", "017", "018", "021", "022",
				"025", "026", "028", "029", "030", "032", "033", "034", "045", "046", "047", "048", "050", "101", "102", "103", "104", "105", "106" })
				sprites.sprites.Add(new Sprite { name = id });

			CityViewSky.Build();
			CityViewResidents.Build();
			CityViewRewards.Build();
		}

		// The camera rig under SkyRoot, which turns it around the axis: a rail of three waypoints from far to near, all
		// looking at the top of the ring (column 18) from before row 0, and the cart carrying the main camera, which starts
		// at the near end.
		private static void CameraRail(GameObject skyRoot)
		{
			GameObject railObject = Scenes.Child(skyRoot, "CameraRail", false);
			railObject.SetActive(false);
			Vector3[] points = { new Vector3(0f, 14f, -9f), new Vector3(0f, 11f, -6.5f), new Vector3(0f, 8f, -3.5f) };
			Transform waypoint = null;
			for (int i = 0; i < points.Length; i++)
			{
				waypoint = Scenes.Add<Waypoint>(railObject, "Waypoint" + i, false).transform;
				waypoint.localPosition = points[i];
				waypoint.localRotation = Quaternion.LookRotation(new Vector3(0f, 5f, 1.7f) - points[i]);
			}
			CameraCart cart = Scenes.Add<CameraCart>(railObject, "CameraCart", false);
			cart.rail = railObject.AddComponent<Rail>();
			cart.transform.localPosition = waypoint.localPosition;
			cart.transform.localRotation = waypoint.localRotation;
			Scenes.MainCamera().transform.SetParent(cart.transform, false);
			railObject.SetActive(true);
		}

		// The surprise-building slot at the left of the tool menu, and the happiness jar with the city level at the top left.
		private static RewardButtonView RewardButton(GameObject canvas, GameObject menu)
		{
			RewardButtonView reward = Scenes.Add<RewardButtonView>(menu, "RewardButton");
			reward.transform.localPosition = new Vector3(-450f, 0f, 0f);
			reward.gameObject.AddComponent<Button>().onClick.AddListener(reward.RewardButtonClick);
			reward.baseImage = reward.gameObject.AddComponent<Image>();
			reward.baseImage.enabled = false;
			GameObject meter = CityPrefabs.Inactive(canvas, "HappinessMeter");
			meter.transform.localPosition = new Vector3(-420f, 330f, 0f);
			reward.happinessMeterObj = meter;
			reward.happinessFillImage = Scenes.Add<Image>(meter, "HappinessFill");
			reward.cityLevelIcon = Scenes.Add<Image>(meter, "CityLevelIcon");
			reward.cityLevelText = Scenes.Add<Text>(reward.cityLevelIcon.gameObject, "CityLevel");
			reward.fullBoxImage = Scenes.Add<Image>(meter, "FullBox");
			reward.grayBoxImage = Scenes.Add<Image>(meter, "GrayBox");
			return reward;
		}

		private static Canvas Canvas(string name, Camera uiCamera)
		{
			Canvas canvas = new GameObject(name, typeof(RectTransform)).AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = uiCamera;
			canvas.gameObject.AddComponent<GraphicRaycaster>();
			return canvas;
		}

		public static void RegisterPrefabs()
		{
			CityPrefabs.Register();
			CityViewCommands.Register();
			Scenes.Prefab("Host/TourCamera", tour => tour.AddComponent<TourCamera>());
			CityViewSky.RegisterPrefabs();
			CityViewResidents.RegisterPrefabs();
			CityViewRewards.RegisterPrefabs();
		}
	}
}

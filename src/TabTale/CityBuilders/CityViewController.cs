using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TabTale.CityBuilders
{
	// The controller of the "CityView" scene. It loads the city chosen on the city select screen (-1 is the demo
	// city, which is not saved) or a top town (from TopTownConfigModel, never saved), keeps the view's rotation around
	// the ground and its zoom, saves the city on leaving and on pause, starts rain, day and night and the traffic,
	// and refills the tools when the iPhone restock countdown ends.
	public class CityViewController : GameView, IBackButtonListener
	{
		public const string citySelectScene = "CitySelect";

		// Set by the city select screen: true when the chosen city has nothing saved.
		public static bool newCity;

		private static CityViewController _instance;
		public static CityViewController Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<CityViewController>();
					if (_instance != null)
					{
						_instance.SelectCity();
					}
				}
				return _instance;
			}
		}

		[Inject]
		public CityStateManager cityStateManager { get; set; }
		[Inject]
		public TopTownConfigModel topTownConfigModel { get; set; }
		[Inject]
		public TutorialStateModel tutorialStateModel { get; set; }
		[Inject]
		public ItemConfigModel itemConfigModel { get; set; }
		[Inject]
		public IAPConfigModel iapConfigModel { get; set; }
		[Inject]
		public IBillingService billingService { get; set; }
		[Inject]
		public IBackButtonService backButtonService { get; set; }
		[Inject]
		public RecipeManager recipeManager { get; set; }
		[Inject]
		public ElementSelector elementSelector { get; set; }
		[Inject]
		public RainTimer rainTimer { get; set; }
		[Inject]
		public DayTimer dayTimer { get; set; }
		[Inject]
		public LoadingBeginSignal loadingBeginSignal { get; set; }
		[Inject]
		public LoadingCompleteSignal loadingCompleteSignal { get; set; }
		[Inject]
		public ScreenDraggedSignal screenDraggedSignal { get; set; }
		[Inject]
		public ScreenScrollSignal screenScrollSignal { get; set; }
		[Inject]
		public ConstructedBuildingSignal constructedBuildingSignal { get; set; }
		[Inject]
		public RainStopSignal rainStopSignal { get; set; }
		[Inject]
		public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

		public RewardButtonView rewardButtonView;
		public DailyTasksButton dailyTasksButton;
		public TutorialHand tutorialHand;
		public Canvas mainUICanvas;
		public GameObject girlRootObj;
		// Holds the camera and the sky; it turns around the ground's axis by currentRotation.
		public Transform skyRootTrans;
		public AdsTimer adsTimer;
		public GameObject fireworksPrefab;

		public float scrollRotationSpeed = 1f;
		public float zoomDuration = 0.5f;
		public int maxResidents = 12;
		public int maxVehicles = 8;
		public int travelTilesPerVehicle = 4;
		// A new city's tools, in the order of GroundElementMenuView and DecorationSideBarView.SerializeElementQuantities.
		public List<int> defaultGroundQuantities = new List<int> { 5, 10, 10, 10, 10, 5, 5, 5 };
		public List<int> defaultAirQuantities = new List<int> { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };

		[HideInInspector]
		public int cityIndex = -1;
		[HideInInspector]
		public int restoreMaterialsSecondsLeft;
		[HideInInspector]
		public Vector3 currentRotation;

		private bool citySelected;
		private int topTownIndex = -1;
		private bool loaded;
		private bool leaving;
		private Color32 lightColor = new Color32(160, 225, 130, 255);
		private Color32 darkColor = new Color32(135, 200, 115, 255);
		private DateTime pauseTime;

		protected override void Awake()
		{
			_instance = this;
			SelectCity();
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();

			LoadCity();
			StartCoroutine(FinishLoadingRoutine());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_instance == this)
			{
				_instance = null;
			}
			TopTownsPopup.topTownClicked = false;
		}

		protected override void OnRegister()
		{
			base.OnRegister();

			recipeManager.SetCityIndex(cityIndex);
			backButtonService.AddListener(this);
			screenDraggedSignal.AddListener(OnScreenDragged);
			screenScrollSignal.AddListener(OnScreenScroll);
			constructedBuildingSignal.AddListener(AddTraffic);
			rainStopSignal.AddListener(OnRainStop);
			iapPurchaseDoneSignal.AddListener(OnPurchased);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			backButtonService.RemoveListener(this);
			screenDraggedSignal.RemoveListener(OnScreenDragged);
			screenScrollSignal.RemoveListener(OnScreenScroll);
			constructedBuildingSignal.RemoveListener(AddTraffic);
			rainStopSignal.RemoveListener(OnRainStop);
			iapPurchaseDoneSignal.RemoveListener(OnPurchased);
		}

		// The restock countdown: GroundElementMenuButtonView stores the deadline when a tool runs out on iPhone.
		private void Update()
		{
			DateTime restoreDate = GlobalObject.GetRestoreMaterialsDate();
			if (restoreDate == default(DateTime))
			{
				restoreMaterialsSecondsLeft = 0;
				return;
			}

			restoreMaterialsSecondsLeft = Mathf.Max(0, Mathf.CeilToInt((float)(restoreDate - DateTime.Now).TotalSeconds));
			if (restoreMaterialsSecondsLeft == 0 && loaded)
			{
				RestoreMaterials();
			}
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				pauseTime = DateTime.Now;
				SaveGame();
			}
			else if (pauseTime != default(DateTime))
			{
				// constructions go on while the game is in the background
				float away = (float)(DateTime.Now - pauseTime).TotalSeconds;
				pauseTime = default(DateTime);
				foreach (TileView tile in AllTiles().Where(t => t.queuedRecipe != null))
				{
					tile.queuedSecondsLeft -= away;
				}
			}
		}

		#region Loading

		private void SelectCity()
		{
			if (citySelected)
			{
				return;
			}
			citySelected = true;

			if (TopTownsPopup.topTownClicked)
			{
				// the popup stores the button's position; the town shown there comes from the chart
				int position = TopTownsPopup.selectedCityIndex;
				List<int> chart = TopTownsPopup.topTownChart;
				topTownIndex = chart != null && position >= 0 && position < chart.Count ? chart[position] : Mathf.Max(0, position);
				cityIndex = -1;
			}
			else
			{
				cityIndex = Mathf.Max(-1, CitySelectController.selectedCityIndex);
			}
		}

		private void LoadCity()
		{
			Dictionary<string, Color32> colors;
			List<string> groundData = new List<string>();
			List<string> airData = new List<string>();
			List<int> groundQuantities = null;
			List<int> airQuantities = null;
			int secondsAway = 0;

			if (topTownIndex >= 0)
			{
				groundData = topTownConfigModel.GetGroundData(topTownIndex) ?? groundData;
				airData = topTownConfigModel.GetAirData(topTownIndex) ?? airData;
				colors = topTownConfigModel.GetColorData(topTownIndex);
				currentRotation = new Vector3(0, 0, topTownConfigModel.GetRotation(topTownIndex));
			}
			else
			{
				// the demo city wears city 1's colours (see CitySelectController.SelectDemoCity)
				colors = cityStateManager.cityStateModel.GetColorData(cityIndex >= 0 ? cityIndex : 1);
				CityData city = cityStateManager.cityStateModel.GetCity(cityIndex);
				if (city != null && !newCity)
				{
					groundData = city.ground;
					airData = city.air;
					groundQuantities = city.groundQuantities;
					airQuantities = city.airQuantities;
					secondsAway = cityStateManager.GetSecondsSinceSave(cityIndex);
				}
				else if (city != null)
				{
					groundData = NewCityJunk();
				}
			}
			newCity = false;

			if (colors != null)
			{
				lightColor = colors["light"];
				darkColor = colors["dark"];
			}
			Ground.Instance.SetTileColors(lightColor, darkColor);
			ApplyView();

			LoadGround(groundData, secondsAway);

			GameObject lastDepleted = elementSelector.lastDepletedObj;
			LoadAir(airData, secondsAway);

			// after the air objects, whose loading counts them off their buttons
			if (GroundElementMenuView.Instance != null)
			{
				GroundElementMenuView.Instance.DeserializeElementQuantities(groundQuantities ?? defaultGroundQuantities);
			}
			if (DecorationSideBarView.Instance != null)
			{
				DecorationSideBarView.Instance.DeserializeElementQuantities(airQuantities ?? defaultAirQuantities);
			}
			elementSelector.lastDepletedObj = lastDepleted;
		}

		// "row,col,recipeId[,secondsLeft[,1 when the queued recipe completes a special building]]"
		private void LoadGround(List<string> groundData, int secondsAway)
		{
			List<List<TileView>> rings = Ground.Instance.tileRingList;
			List<TileView> queuedTiles = new List<TileView>();
			foreach (string entry in groundData)
			{
				string[] fields = entry.Split(',');
				int row, col;
				if (fields.Length < 3 || !int.TryParse(fields[0], out row) || !int.TryParse(fields[1], out col)
					|| row < 0 || row >= rings.Count || col < 0 || col >= rings[row].Count)
				{
					continue;
				}

				Recipe recipe = recipeManager.RecipeForRecipeID(fields[2], false);
				if (recipe == null)
				{
					continue;
				}

				TileView tile = rings[row][col];
				float secondsLeft = fields.Length > 3 ? float.Parse(fields[3], CultureInfo.InvariantCulture) - secondsAway : 0;
				if (secondsLeft > 0)
				{
					tile.queuedRecipe = recipe;
					tile.queuedSecondsLeft = secondsLeft;
					tile.isQueuedRecipeNewlyDiscovered = !recipe.isReward && !recipeManager.IsRecipeDiscovered(recipe);
					tile.isQueuedRecipeSpecial = fields.Length > 4 && fields[4] == "1";
					queuedTiles.Add(tile);
				}
				else
				{
					tile.AddBuilding(recipe, true);
				}
			}

			// after the finished buildings, which a queued special building is made of
			foreach (TileView tile in queuedTiles)
			{
				tile.RestartScaffoldDelay();
			}
		}

		// A new city holds a piece of each junk on free land, off the tiles the tutorial builds on (5,17-19 and 6,18).
		private List<string> NewCityJunk()
		{
			List<TileView> free = AllTiles().Where(t => !Ground.Instance.IsLockedTile(t.rowIndex, t.colIndex)
				&& !(t.rowIndex == 5 && t.colIndex >= 17 && t.colIndex <= 19) && !(t.rowIndex == 6 && t.colIndex == 18)).ToList();
			List<string> junk = new List<string>();
			foreach (Recipe recipe in recipeManager.AllJunk())
			{
				TileView tile = free[UnityEngine.Random.Range(0, free.Count)];
				free.Remove(tile);
				junk.Add(tile.rowIndex + "," + tile.colIndex + "," + recipe.id);
			}
			return junk;
		}

		// "type,x,y,z,depth,secondsLeft", the position local to the SkyView
		private void LoadAir(List<string> airData, int secondsAway)
		{
			SkyView sky = SkyView.Instance;
			if (sky == null)
			{
				return;
			}

			foreach (string entry in airData)
			{
				string[] fields = entry.Split(',');
				AirElementType type;
				if (fields.Length < 6 || !Enum.TryParse(fields[0], out type))
				{
					continue;
				}

				Vector3 local = new Vector3(ParseFloat(fields[1]), ParseFloat(fields[2]), ParseFloat(fields[3]));
				int secondsLeft = int.Parse(fields[5]) - secondsAway;
				if (secondsLeft > 0)
				{
					sky.AddAirObject(type, sky.transform.TransformPoint(local), int.Parse(fields[4]), secondsLeft, true);
				}
			}
		}

		private IEnumerator FinishLoadingRoutine()
		{
			// the tiles build their buildings one frame after they are asked and show them a frame later (junk listens
			// for the loading's end while shown)
			yield return null;
			yield return null;
			yield return null;

			loaded = true;
			// first a car on a road beside each hospital, bus stop and police station: it is their ambulance, bus or police car
			foreach (BuildingView special in BuildingView.allBuildings.Where(b => b.recipe != null && new[] { "045", "032", "047" }.Contains(b.recipe.id)).ToList())
			{
				List<TileView> tiles;
				List<GroundDirection> directions;
				Ground.Instance.GetAdjacentTiles(out tiles, out directions, special.parentTile);
				TileView road = tiles.FirstOrDefault(t => t.building != null && t.building.recipe != null && Recipe.CanBeTraveledByType(t.building.recipe, VehicleType.CAR));
				AddTraffic(road != null ? road.building : null);
			}
			foreach (BuildingView building in BuildingView.allBuildings.ToList())
			{
				AddTraffic(building);
			}

			// a rain the last visit left is over (its stop went with that scene); OnRainStop sets the timer again
			rainTimer.Cancel();
			dayTimer.StartCycle();

			if (tutorialStateModel.CurrentTutorial >= 2)
			{
				CheckAdsTimer();
			}
			else if (adsTimer != null)
			{
				adsTimer.gameObject.SetActive(false);
			}

			loadingCompleteSignal.Dispatch();
		}

		#endregion

		#region Saving

		public void SaveGame()
		{
			CityData city = cityStateManager.cityStateModel.GetCity(cityIndex);
			if (!loaded || city == null || TopTownsPopup.topTownClicked)
			{
				return;
			}

			city.ground = AllTiles().OrderBy(t => LoadOrder(t)).Select(t => GetTileEntry(t)).Where(e => e != null).ToList();
			city.air = SkyView.Instance == null ? new List<string>() : SkyView.Instance.allAirObjects.Select(a => GetAirEntry(a)).ToList();
			if (GroundElementMenuView.Instance != null)
			{
				city.groundQuantities = GroundElementMenuView.Instance.SerializeElementQuantities();
			}
			if (DecorationSideBarView.Instance != null)
			{
				city.airQuantities = DecorationSideBarView.Instance.SerializeElementQuantities();
			}
			if (rewardButtonView != null)
			{
				city.level = rewardButtonView.currentLevel;
			}
			city.color = new List<Color32> { lightColor, darkColor };
			cityStateManager.SaveCity(cityIndex);
		}

		private string GetTileEntry(TileView tile)
		{
			string position = tile.rowIndex + "," + tile.colIndex + ",";
			if (tile.queuedRecipe != null)
			{
				return position + tile.queuedRecipe.id + "," + Mathf.CeilToInt(tile.queuedSecondsLeft) + (tile.isQueuedRecipeSpecial ? ",1" : "");
			}
			if (tile.specialBuildingMainTile != null)
			{
				// a part of a special building keeps the building it was made from
				return string.IsNullOrEmpty(tile.baseRecipeID) ? null : position + tile.baseRecipeID;
			}
			if (tile.building != null && tile.building.recipe != null && !tile.building.IsBeingDemolished()
				&& tile.building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
			{
				return position + tile.building.recipe.id;
			}
			return null;
		}

		// Each special building's parts together, its main tile last: LoadGround rebuilds it at the part it reads last.
		private static int LoadOrder(TileView tile)
		{
			TileView main = tile.specialBuildingMainTile;
			return main == null ? int.MaxValue : (main.rowIndex * 1000 + main.colIndex) * 2 + (main == tile ? 1 : 0);
		}

		private string GetAirEntry(AirObjectView air)
		{
			Vector3 p = air.transform.localPosition;
			return string.Join(",", air.airElementType.ToString(), p.x.ToString("R", CultureInfo.InvariantCulture), p.y.ToString("R", CultureInfo.InvariantCulture),
				p.z.ToString("R", CultureInfo.InvariantCulture), air.skyDepthIndex.ToString(), air.secondsLeft.ToString());
		}

		#endregion

		#region View

		// A drag turns the city as far as the ground under the finger moves (CityCameraController.GetRotationAngle); its
		// vertical part slides the camera cart.
		private void OnScreenDragged(Vector2 delta)
		{
			if (TileView.dragDisabled)
			{
				return;
			}
			CityCameraController cameraController = GetComponent<CityCameraController>();
			if (cameraController.rotationActive)
			{
				currentRotation.z += cameraController.GetRotationAngle(delta.x);
			}
			ApplyView();
			cameraController.OnScreenPan(delta);
		}

		// Horizontal scroll turns the city, vertical scroll (and a pinch) moves the camera cart along its rail.
		public void OnScreenScroll(Vector2 delta)
		{
			currentRotation.z += delta.x * scrollRotationSpeed;
			GetComponent<CityCameraController>().OnScreenScroll(delta);
			ApplyView();
		}

		// Moves the camera cart all the way out (to the rail's start), or all the way in when already out.
		public IEnumerator OnZoomClickRoutine()
		{
			CityCameraController cameraController = GetComponent<CityCameraController>();
			float from = cameraController.cameraCart.PositionInCurve;
			float to = from > 0.5f ? 0f : 1f;
			for (float t = 0; t < zoomDuration; t += Time.deltaTime)
			{
				cameraController.cameraCart.PositionInCurve = Mathf.SmoothStep(from, to, t / zoomDuration);
				yield return null;
			}
			cameraController.cameraCart.PositionInCurve = to;
		}

		private void ApplyView()
		{
			currentRotation.z = Mathf.Repeat(currentRotation.z, 360f);
			if (skyRootTrans != null)
			{
				skyRootTrans.localEulerAngles = currentRotation;
			}
		}

		public void ShowFireworks()
		{
			if (fireworksPrefab == null)
			{
				return;
			}
			GameObject fireworks = Instantiate(fireworksPrefab);
			fireworks.transform.SetParent(mainUICanvas != null ? mainUICanvas.transform : transform, false);
			Destroy(fireworks, 4f);
		}

		public void CheckAdsTimer()
		{
			if (adsTimer == null)
			{
				return;
			}
			string noAdsIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("NoAds").iapConfigId);
			string fullVersionIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
			adsTimer.gameObject.SetActive(!TopTownsPopup.topTownClicked && !billingService.IsPurchased(noAdsIap) && !billingService.IsPurchased(fullVersionIap));
		}

		private void OnPurchased(PurchaseIAPResult result)
		{
			if (tutorialStateModel.CurrentTutorial >= 2)
			{
				CheckAdsTimer();
			}
		}

		#endregion

		#region City life

		private void OnRainStop(bool immediately)
		{
			rainTimer.SetTimer();
		}

		// Vehicles on the roads, rails and rivers (a vehicle for every few tiles of its kind), residents from the houses.
		private void AddTraffic(BuildingView building)
		{
			if (building == null || building.recipe == null || building.parentTile == null)
			{
				return;
			}

			foreach (VehicleType type in Enum.GetValues(typeof(VehicleType)))
			{
				if (Recipe.CanBeTraveledByType(building.recipe, type))
				{
					int tiles = BuildingView.allBuildings.Count(b => b.recipe != null && Recipe.CanBeTraveledByType(b.recipe, type));
					// the vehicles of this kind: those heading for a tile of this kind
					int vehicles = VehicleView.allVehicles.Count(v => v.GetTargetTile() != null && v.GetTargetTile().building != null
						&& v.GetTargetTile().building.recipe != null && Recipe.CanBeTraveledByType(v.GetTargetTile().building.recipe, type));
					if (VehicleView.allVehicles.Count < maxVehicles && vehicles < tiles / travelTilesPerVehicle)
					{
						VehicleView.CreateVehicle(type, building);
					}
					return;
				}
			}

			if (building.recipe.recipe != null && building.recipe.recipe.Exists(l => l.Contains(GroundElementType.ChocolateCube))
				&& ResidentView.allResidents.Count < maxResidents)
			{
				ResidentView.CreateResident(building);
			}
		}

		private void RestoreMaterials()
		{
			PlayerPrefs.DeleteKey(GlobalObject.kRestoreMaterialsTimeKey);
			PlayerPrefs.Save();
			restoreMaterialsSecondsLeft = 0;

			GroundElementMenuView menu = GroundElementMenuView.Instance;
			if (menu != null)
			{
				List<int> quantities = menu.SerializeElementQuantities();
				for (int i = 0; i < quantities.Count && i < defaultGroundQuantities.Count; i++)
				{
					if (quantities[i] == 0)
					{
						quantities[i] = defaultGroundQuantities[i];
					}
				}
				menu.DeserializeElementQuantities(quantities);
			}
		}

		#endregion

		#region Leaving

		public void BackClick()
		{
			if (!leaving)
			{
				StartCoroutine(GoBackRoutine());
			}
		}

		// The first lessons keep the player in the city (they also hide the back button).
		public bool HandleBackButtonPress()
		{
			if (tutorialStateModel.CurrentTutorial >= 2 || TopTownsPopup.topTownClicked)
			{
				BackClick();
			}
			return true;
		}

		private IEnumerator GoBackRoutine()
		{
			leaving = true;
			SaveGame();
			if (loaded && cityIndex >= 0 && !TopTownsPopup.topTownClicked && !cityStateManager.IsCityEmpty(cityIndex))
			{
				yield return StartCoroutine(TakeScreenshotRoutine());
			}
			loadingBeginSignal.Dispatch();
			yield return new WaitForSeconds(1.5f);
			GameApplication.Instance.SceneManager.SwitchScene(citySelectScene);
		}

		// The picture of the city on its city select button.
		private IEnumerator TakeScreenshotRoutine()
		{
			if (mainUICanvas != null)
			{
				mainUICanvas.enabled = false;
			}
			yield return new WaitForEndOfFrame();

			Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			screenshot.Apply();
			string path = CityStateManager.GetScreenshotPath(cityIndex);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, screenshot.EncodeToPNG());
			Destroy(screenshot);

			if (mainUICanvas != null)
			{
				mainUICanvas.enabled = true;
			}
		}

		#endregion

		private static IEnumerable<TileView> AllTiles()
		{
			return Ground.Instance == null ? Enumerable.Empty<TileView>() : Ground.Instance.tileRingList.SelectMany(ring => ring);
		}

		private static float ParseFloat(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}
	}
}

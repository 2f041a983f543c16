// The "CityView" scene's part for residents, traffic and wishes (built after the city itself): the wish loop, the prefabs of the residents, vehicles, wish bubble and city-care props, what the building models add for them, and the commands bubble, life and seed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace CityBuildersHost
{
	/// <summary>
	/// Builds the residents, vehicles, wish bubble and city-care prefabs, extends the building
	/// prefabs with houses, the crossing and city care, and adds the bubble, life and seed
	/// commands. Build creates the two scene-wide watchers; CityLifeWatch then turns what it sees
	/// each frame into event text for the life command.
	/// </summary>
	public static class CityViewResidents
	{
		// Referenced from prefabs (serialized fields), not loaded by the game by path.
		private const string Interaction = "Prefabs/Residents/Interaction", Cleaning = "Prefabs/Buildings/CityCareCleaning", Trimming = "Prefabs/Buildings/CityCareTrimming",
			CleaningEmitter = "Prefabs/Buildings/CityCareCleaningEmitter", TrimmingEmitter = "Prefabs/Buildings/CityCareTrimmingEmitter";
		// The houses and shops residents walk into (their models carry the HumanBuildingInteractionLauncher).
		private static readonly string[] Houses = { "001", "002", "003", "004", "005", "006", "007", "008", "011" };
		/// <summary>
		/// Each name becomes a prefab path "Prefabs/Vehicles/Vehicle" + name, so "Bus" gives
		/// "Prefabs/Vehicles/VehicleBus".
		/// </summary>
		private static readonly string[] Vehicles = { "CandyTruck", "CandyTruck_Blue", "CandyTruck_Green", "CandyTruck_Orange", "CandyTruck_Purple", "CandyTruck_Yellow", "Boat", "Train", "Ambulance", "Bus", "PoliceCar" };

		public static void Build()
		{
			// CityLifeWatch sets its static instance in Start, so Report and Owner read "no city
			// open" or fail until this object has had its first frame.
			new GameObject("ThoughtBubbleLoop").AddComponent<ThoughtBubbleLoop>();
			new GameObject("CityLifeWatch").AddComponent<CityLifeWatch>();
		}

		public static void RegisterPrefabs()
		{
			// Each Identity value gets two prefabs: its walking character and the three-second
			// interaction shown when it goes inside a house.
			foreach (ResidentView.Identity identity in Enum.GetValues(typeof(ResidentView.Identity)))
			{
				Scenes.Prefab("Prefabs/Residents/Character" + identity, root => Resident(root, identity));
				Scenes.Prefab(Interaction + identity, root =>
				{
					root.AddComponent<HumanBuildingInteractionView>().animationDuration = 3f;
					Scenes.Add<Animator>(root, identity + "Inside", false);
				});
			}
			foreach (string name in Vehicles)
				Scenes.Prefab("Prefabs/Vehicles/Vehicle" + name, Vehicle);
			Scenes.Prefab("Prefabs/Shared/ThoughtBubble", Bubble);
			Scenes.Prefab("Prefabs/Buildings/CityCareBuildingDirt", root => root.AddComponent<DirtView>().dirtRenderer = root.AddComponent<SpriteRenderer>());
			Scenes.Prefab("Prefabs/Buildings/CityCareOvergrownFlower", root => Overgrown(root, 3));
			Scenes.Prefab("Prefabs/Buildings/CityCareOvergrownForest", root => Overgrown(root, 6));
			// The three cleaners, Cleaner1 to Cleaner3, start hidden (Actor's default), while the
			// gardener starts shown.
			Scenes.Prefab(Cleaning, root => root.AddComponent<CleaningSequence>().animatedHumans = Enumerable.Range(1, 3).Select(i => Actor(root, "Cleaner" + i)).ToList());
			Scenes.Prefab(Trimming, root => root.AddComponent<TrimmingTree>().container = Actor(root, "Gardener", true));
			Scenes.Prefab(CleaningEmitter, root => root.AddComponent<ParticleSystem>());
			Scenes.Prefab(TrimmingEmitter, root => root.AddComponent<ParticleSystem>());
			Scenes.Extend("Prefabs/Buildings/Building", CityCare);
			// Iterates a copy, so if Extend changes Registered, the enumeration is not disturbed.
			foreach (string path in Scenes.Registered.ToList())
			{
				// "Prefabs/Buildings/" is 18 characters long, so this takes the next three, such
				// as "005" from "Prefabs/Buildings/005...". Paths outside that folder, or not
				// starting with "0", give null, which matches neither branch.
				string id = path.StartsWith("Prefabs/Buildings/0") ? path.Substring(18, 3) : null;
				if (Houses.Contains(id))
					Scenes.Extend(path, House);
				else if (id == "030")
					Scenes.Extend(path, Crossing);
			}
			Commands.Add("bubble", TapBubble);
			Commands.Add("life", args => CityLifeWatch.Report());
			// seed <n>: the same random choices from here on, for a run that can be repeated
			Commands.Add("seed", args => { UnityEngine.Random.InitState(int.Parse(args[0])); return null; });
		}

		// A resident: its shadow (what the camera sees), the walking agent, the body's and the umbrella's animators, its wishes.
		private static void Resident(GameObject root, ResidentView.Identity identity)
		{
			root.AddComponent<SpriteRenderer>();
			root.AddComponent<AvatarNavAgent>();
			ResidentView resident = root.AddComponent<ResidentView>();
			resident.identity = identity;
			Animator body = Scenes.Add<Animator>(root, "Body", false);
			// The same Body animator is handed to both the ResidentView and the city-care
			// animation view.
			CityPrefabs.Set(resident, "animator", body);
			CityCareResidentAnimationView care = root.AddComponent<CityCareResidentAnimationView>();
			CityPrefabs.Set(care, "residentView", resident);
			CityPrefabs.Set(care, "animator", body);
			// UmbrellaWalk starts hidden; CityLifeWatch.Doing reads its activeSelf to report a
			// resident walking under an umbrella.
			CityPrefabs.Set(care, "umbrellaWalkAnimator", Actor(root, "UmbrellaWalk").GetComponent<Animator>());
			root.AddComponent<DisableOffscreenMovingObjects>();
		}

		// A vehicle: its shadow, the driving agent, and the body (rootTrans, with the wheels' animator) that turns and bobs.
		private static void Vehicle(GameObject root)
		{
			root.AddComponent<SpriteRenderer>();
			root.AddComponent<VehicleNavAgent>();
			VehicleView vehicle = root.AddComponent<VehicleView>();
			// CityLifeWatch reads this Body child: its local height above 0.01 counts as being on
			// a bridge, and a disabled Animator as stopped wheels.
			Animator wheels = Scenes.Add<Animator>(root, "Body", false);
			CityPrefabs.Set(vehicle, "rootTrans", wheels.transform);
			root.AddComponent<DisableOffscreenMovingObjects>();
		}

		// The wish bubble over a resident or building: a cloud to tap, the requested object in it.
		private static void Bubble(GameObject root)
		{
			ThoughtBubbleView bubble = root.AddComponent<ThoughtBubbleView>();
			GameObject cloud = Scenes.Child(root, "Cloud", false);
			cloud.transform.localPosition = new Vector3(0f, 1f, 0f); // high enough over the roof to be seen past the ring from the cart's far end
			cloud.AddComponent<SpriteRenderer>();
			// The box collider is what Reach's Physics.Raycast must hit for a tap to count as
			// reaching the bubble.
			cloud.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.05f);
			cloud.AddComponent<BubbleTrigger>();
			bubble.requestedObject = Scenes.Add<SpriteRenderer>(cloud, "RequestedObject", false);
			bubble.waterHoseSprite = new Sprite { name = "WaterHose" };
			bubble.shearsSprite = new Sprite { name = "Shears" };
			bubble.umbrellaSprite = new Sprite { name = "Umbrella" };
			// The "Grayscale" name matters: CityLifeWatch.Describe adds "(locked)" when the
			// requested object's shared material has that name.
			CityPrefabs.Set(bubble, "grayscale", new Material(Shader.Find("Sprites/Grayscale")) { name = "Grayscale" });
		}

		private static void Overgrown(GameObject root, int bunches)
		{
			// Flowers get three bunches, Grass1 to Grass3, and forests six, all shown from the
			// start.
			root.AddComponent<OvergrownGrass>().grassBunches = Enumerable.Range(1, bunches).Select(i => Actor(root, "Grass" + i, true)).ToList();
		}

		// A child with an animator (shown or hidden).
		private static GameObject Actor(GameObject parent, string name, bool shown = false)
		{
			GameObject go = Scenes.Child(parent, name, false);
			go.AddComponent<Animator>();
			go.SetActive(shown);
			return go;
		}

		// Every building: the city-care wishes (clean or trim) and the pausing of its effects while off screen.
		private static void CityCare(GameObject root)
		{
			root.AddComponent<SpriteRenderer>();
			CityCareBuildingAnimationView care = root.AddComponent<CityCareBuildingAnimationView>();
			// Reads the BuildingView already on the root; this is null if that component is not
			// there when the extension runs.
			CityPrefabs.Set(care, "building", root.GetComponent<BuildingView>());
			// Loads the Cleaning and Trimming paths registered in RegisterPrefabs, each wrapped in
			// a one-item list.
			care.cityCareBuildingCleaningPrefabs = new List<GameObject> { Resources.Load<GameObject>(Cleaning) };
			care.cityCareTreeTrimmingPrefabs = new List<GameObject> { Resources.Load<GameObject>(Trimming) };
			care.cityCareBuildingCleaningEmitter = Resources.Load<GameObject>(CleaningEmitter);
			care.cityCareTreeTrimmingEmitter = Resources.Load<GameObject>(TrimmingEmitter);
			root.AddComponent<DisableOffscreenBuilding>();
		}

		// A house: the dirt goes on its walls; residents walk in through the door at the front (lower rows) and play inside.
		private static void House(GameObject root)
		{
			Scenes.Child(root, "Walls", false).AddComponent<DirtContainer>();
			HumanBuildingInteractionLauncher door = Scenes.Child(root, "Door", false).AddComponent<HumanBuildingInteractionLauncher>();
			door.entranceDirection = GroundDirection.UP;
			door.entrancePath = new List<Transform>();
			// Two steps, Path0 at z -0.2 and Path1 at z -0.05; each name is taken from the count
			// before its step is added.
			foreach (float z in new[] { -0.2f, -0.05f })
			{
				Transform step = Scenes.Child(door.gameObject, "Path" + door.entrancePath.Count, false).transform;
				step.localPosition = new Vector3(0f, 0f, z);
				door.entrancePath.Add(step);
			}
			foreach (ResidentView.Identity identity in Enum.GetValues(typeof(ResidentView.Identity)))
			{
				// Lower-cases the identity's first letter and appends "Animations", so an identity
				// spelled Abc fills the field abcAnimations with its Interaction prefab.
				string field = char.ToLowerInvariant(identity.ToString()[0]) + identity.ToString().Substring(1) + "Animations";
				CityPrefabs.Set(door, field, new List<GameObject> { Resources.Load<GameObject>(Interaction + identity) });
			}
		}

		// The railroad crossing: the toll-booth barrier (Roadblock: the building's switch and its "TollBooth" clip) and the
		// crossing's gate (RailroadCrossing with its animator).
		private static void Crossing(GameObject root)
		{
			GameObject barrier = Scenes.Child(root, "Barrier", false);
			Animation clip = barrier.AddComponent<Animation>();
			// The clip is added under the same name, "TollBooth", with a length of half a second.
			clip.AddClip(new AnimationClip { name = "TollBooth", length = 0.5f }, "TollBooth");
			barrier.AddComponent<BuildingSwitch>();
			barrier.AddComponent<Roadblock>();
			RailroadCrossing crossing = Scenes.Child(root, "Crossing", false).AddComponent<RailroadCrossing>();
			crossing.animator = Scenes.Add<Animator>(crossing.gameObject, "Gate", false);
		}

		// bubble [n | words]: pointer down and up on the n-th wish bubble as life lists them (or the first whose wish reads
		// with those words, one a tap reaches if there is one), through the event system's raycast.
		private static string TapBubble(string[] args)
		{
			List<ThoughtBubbleView> bubbles = CityLifeWatch.Bubbles();
			int n;
			Vector3 point;
			// A first argument that is not an integer switches to word matching. All arguments are
			// joined and searched for, ignoring case, in each bubble's description. The first
			// match a tap can reach is preferred, then the first match at all. With no match,
			// IndexOf(null) is -1, so n becomes 0 and the range check below rejects it.
			if (args.Length > 0 && !int.TryParse(args[0], out n))
			{
				List<ThoughtBubbleView> fit = bubbles.Where(b => CityLifeWatch.Describe(b).IndexOf(string.Join(" ", args), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
				n = bubbles.IndexOf(fit.FirstOrDefault(b => Reach(b, out point) == null) ?? fit.FirstOrDefault()) + 1;
			}
			else
				n = args.Length > 0 ? int.Parse(args[0]) : 1;
			if (n < 1 || n > bubbles.Count)
				return bubbles.Count == 0 ? "no wish bubbles" : "no such bubble; " + bubbles.Count + " shown";
			string wish = CityLifeWatch.Describe(bubbles[n - 1]);
			// Resident wishes other than an umbrella ask for a building; cleaning, trimming and
			// umbrella wishes do not.
			bool asksForBuilding = bubbles[n - 1].thoughtBubbleType == ThoughtBubbleView.ThoughtBubbleType.ResidentRequest && bubbles[n - 1].residentRequestType != ThoughtBubbleView.ResidentRequestType.Umbrella;
			string unreachable = Reach(bubbles[n - 1], out point);
			if (unreachable != null)
				return "bubble " + n + unreachable;
			// Snapshot of the empty tiles before the tap, so that afterwards any of them holding a
			// building or queued recipe is reported as what the tap started.
			List<TileView> empty = Ground.Instance.tileRingList.SelectMany(r => r).Where(t => t.building == null && t.queuedRecipe == null).ToList();
			// Pointer down for one frame, then up, then a tenth of a second for the game to react.
			Input.SetMouse(point, true);
			GameHost.Run(GameHost.FrameTime);
			Input.SetMouse(point, false);
			GameHost.Run(0.1f);
			string result = "tapped: " + wish;
			foreach (TileView tile in empty.Where(t => t.building != null || t.queuedRecipe != null))
				result += "; building " + CityLifeWatch.WithArticle((tile.queuedRecipe ?? tile.building.recipe).name) + " at " + tile.rowIndex + "," + tile.colIndex;
			GameObject palette = GameObject.Find("RecipePalette");
			// When a building wish started nothing, reports the palette instead, read from the
			// private currentPaletteRecipe field. An active "GetFree" child marks the unlock
			// palette. GameObject.Find only sees active objects.
			if (asksForBuilding && palette != null && !result.Contains("; building"))
			{
				Recipe shown = (Recipe)typeof(GroundElementMenuView).GetField("currentPaletteRecipe", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GroundElementMenuView.Instance);
				result += "; the " + (palette.transform.Find("GetFree").gameObject.activeSelf ? "unlock" : "recipe") + " palette opens for the " + shown.name;
			}
			return result;
		}

		// Where on the screen the bubble's cloud is, or why a tap does not reach it.
		private static string Reach(ThoughtBubbleView bubble, out Vector3 point)
		{
			// Takes the first collider under the bubble, which is the cloud's box collider in the
			// bubble prefab.
			Collider cloud = bubble.GetComponentInChildren<Collider>();
			point = Camera.main.WorldToScreenPoint(cloud.transform.position);
			RaycastHit hit;
			// z at or below 0 means the point is behind the camera.
			if (point.z <= 0f || point.x < 0f || point.y < 0f || point.x > Screen.width || point.y > Screen.height)
				return " is out of view (drag to turn the city)";
			// && binds tighter than ||: the tap fails when the ray misses everything, or when it
			// hits something other than the cloud that has no SkyView. A collider with a SkyView
			// does not block. A miss leaves hit.collider null, which reads "nothing".
			if (!Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit) || hit.collider != cloud && hit.collider.GetComponent<SkyView>() == null)
				return " is hidden behind " + (hit.collider == null ? "nothing" : hit.collider.name);
			return null;
		}
	}

	// What the bubble prefab's EventTrigger does: the pointer going up on the cloud calls ThoughtBubbleView.OnPointerUp.
	public class BubbleTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Left empty but still needed: Unity's event system sends pointer up only to the object
		/// that took the pointer down, and only an IPointerDownHandler takes it.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData) { }

		public void OnPointerUp(PointerEventData eventData)
		{
			GetComponentInParent<ThoughtBubbleView>().OnPointerUp();
		}
	}

	// Watches the city's life for the life command: what residents, vehicles, crossings and wishes do, as a player sees it.
	public class CityLifeWatch : MonoBehaviour
	{
		/// <summary>
		/// Set in Start and used by the static Report and Owner.
		/// </summary>
		private static CityLifeWatch _instance;
		/// <summary>
		/// Event texts gathered since the last Report, which clears them.
		/// </summary>
		private readonly List<string> _events = new List<string>();
		/// <summary>
		/// A fixed display name per object, numbered in first-seen order; it is never cleared, so
		/// numbers are not reused.
		/// </summary>
		private readonly Dictionary<Object, string> _names = new Dictionary<Object, string>();
		/// <summary>
		/// The last recorded state per object, the basis for Change's event detection.
		/// </summary>
		private readonly Dictionary<Object, string> _states = new Dictionary<Object, string>();
		/// <summary>
		/// Wave counts per resident name, folded into the events and cleared by Report.
		/// </summary>
		private readonly Dictionary<string, int> _waves = new Dictionary<string, int>();
		/// <summary>
		/// The last tile edge each resident was seen on, so an edge is counted only when it
		/// changes.
		/// </summary>
		private readonly Dictionary<ResidentView, string> _edges = new Dictionary<ResidentView, string>();
		private int _edgesWalked, _forbiddenEdges;
		private ThoughtBubbleFulfilledSignal _fulfilled;
		private ThoughtBubbleTimeoutSignal _timeout;

		private void Start()
		{
			_instance = this;
			// Both signals come from the injection binder through CityViewCommands.Get.
			_fulfilled = CityViewCommands.Get<ThoughtBubbleFulfilledSignal>();
			_timeout = CityViewCommands.Get<ThoughtBubbleTimeoutSignal>();
			_fulfilled.AddListener(OnFulfilled);
			_timeout.AddListener(OnTimeout);
		}

		private void OnDestroy()
		{
			// Start may never have run (an object destroyed before its first frame gets no Start),
			// so the listeners are removed only if they were added.
			if (_fulfilled != null)
			{
				_fulfilled.RemoveListener(OnFulfilled);
				_timeout.RemoveListener(OnTimeout);
			}
		}

		private void OnFulfilled(ThoughtBubbleView bubble) { _events.Add(Owner(bubble) + ": wish fulfilled"); }
		private void OnTimeout(ThoughtBubbleView bubble) { _events.Add(Owner(bubble) + ": wish timed out"); }

		private void LateUpdate()
		{
			// Iterates a copy of the residents list, since residents may be added or removed
			// during the frame.
			foreach (ResidentView resident in ResidentView.allResidents.ToList())
			{
				TileView tile = resident.GetCurrentTile();
				TileView house = tile == null ? null : tile.specialBuildingMainTile ?? tile;
				bool inside = resident.interactingWithBuilding && resident.transform.localScale == Vector3.zero;
				// The first state seen for a resident is stored without an event, so only later
				// changes are reported.
				Change(resident, inside ? "inside" : "outside", (was, now) => Name(resident) + (now == "inside" ? " went into the " : " came out of the ") + Building(house));
				Animator body = resident.transform.Find("Body").GetComponent<Animator>();
				// Each raised Wave trigger is counted once and then reset, so it is not counted
				// again next frame.
				if (body.GetBool("Wave"))
				{
					body.ResetTrigger("Wave");
					int waves;
					_waves.TryGetValue(Name(resident), out waves);
					_waves[Name(resident)] = waves + 1;
				}
				TileView side = resident.GetAdjacentTileToPath();
				// An edge is written "row,col|row,col" for the current tile and the tile beside
				// the path; none is recorded while a resident is at a building.
				string edge = tile == null || side == null || resident.interactingWithBuilding ? null : Tile(tile) + "|" + Tile(side);
				string lastEdge;
				if (edge != null && (!_edges.TryGetValue(resident, out lastEdge) || lastEdge != edge))
				{
					_edges[resident] = edge;
					_edgesWalked++;
					// An edge counts as forbidden when both tiles can be travelled by the same
					// vehicle type.
					if (Enum.GetValues(typeof(VehicleType)).Cast<VehicleType>().Any(t => Travelled(tile, t) && Travelled(side, t)))
						_forbiddenEdges++;
				}
			}
			foreach (VehicleView vehicle in VehicleView.allVehicles.ToList())
			{
				Transform body = vehicle.transform.Find("Body");
				TileView at = vehicle.GetTargetTile();
				// Looks for recipe id "030" (the id whose models get the Crossing extension) on
				// the vehicle's target or previous target tile.
				TileView barrier = new[] { at, vehicle.GetPreviousTargetTile() }.FirstOrDefault(t => t != null && t.building != null && t.building.recipe != null && t.building.recipe.id == "030");
				bool waiting = !vehicle.GetComponent<VehicleNavAgent>().enabled && barrier != null && barrier.building.isOn;
				// Driving to bridge or waiting produces an event. Going from waiting to driving
				// reads "drives on", and any other return to driving produces nothing.
				Change(vehicle, waiting ? "waiting" : body.localPosition.y > 0.01f ? "bridge" : "driving", (was, now) =>
					now == "waiting" ? Name(vehicle) + " waits at the closed barrier at " + Tile(barrier) + (body.GetComponent<Animator>().enabled ? "" : " (wheels stopped)")
					: now == "bridge" ? Name(vehicle) + " bobs up over the bridge at " + Tile(new[] { at, vehicle.GetPreviousTargetTile() }.FirstOrDefault(t => t != null && t.building != null && t.building.recipe != null && (t.building.recipe.id == "021" || t.building.recipe.id == "022")) ?? at)
					: was == "waiting" ? Name(vehicle) + " drives on" : null);
			}
			// DestroyVehicle takes a vehicle off the list at once; the object goes at the end of the frame
			foreach (VehicleView gone in Object.FindObjectsOfType<VehicleView>().Where(v => !VehicleView.allVehicles.Contains(v)))
				Change(gone, "removed", (was, now) => Name(gone) + " at " + Tile(gone.GetTargetTile()) + " removed: nowhere to go", true);
			foreach (BuildingView building in BuildingView.allBuildings.Where(b => b != null && b.recipe != null && b.recipe.id == "030"))
			{
				RailroadCrossing crossing = building.GetComponentInChildren<RailroadCrossing>();
				// The first sighting of a crossing produces no event; later barrier or gate
				// changes do.
				Change(building, (building.isOn ? "barrier closed" : "barrier open") + (crossing != null && !crossing.isOpen ? ", gate closed" : ", gate open"),
					(was, now) => was == null ? null : "crossing at " + Tile(building.parentTile) + ": " + now);
			}
			foreach (ThoughtBubbleView bubble in Bubbles())
				Change(bubble, bubble.thoughtBubbleType + " " + bubble.residentRequestType + " " + bubble.buildingRequestType, (was, now) => Describe(bubble), true);
		}

		// Records a new state; the event text (when not null) is given the old and new state.
		private void Change(Object thing, string state, Func<string, string, string> describe, bool first = false)
		{
			string was;
			_states.TryGetValue(thing, out was);
			if (was == state)
				return;
			_states[thing] = state;
			// Worked example: a new object with state "outside" and first false is stored
			// silently, while a new "waiting" or "bridge" state, or any state with first true,
			// calls describe with was null. A null text records the state but adds no event.
			string text = was == null && !first && state != "waiting" && state != "bridge" ? null : describe(was, state);
			if (text != null)
				_events.Add(text);
		}

		public static List<ThoughtBubbleView> Bubbles()
		{
			// a bubble whose setup failed is on its way out: its owner made no request
			return Object.FindObjectsOfType<ThoughtBubbleView>().Where(b => ThoughtBubbleView.allThoughtBubbleRequest.Contains(b.GetComponentInParent<IThoughtBubblesRequest>())).ToList();
		}

		/// <summary>
		/// Building requests read "cleaned" for CleanBuilding and "trimmed" for any other type.
		/// Resident wishes use the recipe name, falling back to the enum name, and add "(locked)"
		/// when the Grayscale material is on the requested object.
		/// </summary>
		public static string Describe(ThoughtBubbleView bubble)
		{
			string wish;
			if (bubble.thoughtBubbleType == ThoughtBubbleView.ThoughtBubbleType.BuildingRequest)
				return Owner(bubble) + (bubble.buildingRequestType == ThoughtBubbleView.BuildingRequestType.CleanBuilding ? " asks to be cleaned" : " asks to be trimmed");
			if (bubble.residentRequestType == ThoughtBubbleView.ResidentRequestType.Umbrella)
				wish = "an umbrella";
			else
			{
				Recipe recipe = CityViewCommands.Get<RecipeManager>().RecipeForResidentRequestType(bubble.residentRequestType);
				wish = WithArticle(recipe == null ? bubble.residentRequestType.ToString() : recipe.name) + (bubble.requestedObject.sharedMaterial != null && bubble.requestedObject.sharedMaterial.name == "Grayscale" ? " (locked)" : "");
			}
			return Owner(bubble) + " wishes for " + wish;
		}

		private static string Owner(ThoughtBubbleView bubble)
		{
			// The resident is taken from the bubble's parents first, then from the bubble's own
			// field; without a resident the building is used, and "?" if there is neither.
			ResidentView resident = bubble.GetComponentInParent<ResidentView>() ?? bubble.residentView;
			if (resident != null)
				return _instance.Name(resident) + " at " + Tile(resident.GetCurrentTile());
			BuildingView building = bubble.buildingView ?? bubble.GetComponentInParent<BuildingView>();
			return building == null ? "?" : "the " + Building(building.parentTile);
		}

		public static string Report()
		{
			CityLifeWatch watch = _instance;
			if (watch == null)
				return "no city open";
			StringBuilder sb = new StringBuilder();
			RewardButtonView reward = CityViewController.Instance.rewardButtonView;
			// partialHappiness is a private float, read through reflection.
			float partial = (float)typeof(RewardButtonView).GetField("partialHappiness", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(reward);
			sb.AppendFormat(CultureInfo.InvariantCulture, "happiness {0} (+{1:0.0} toward the next token; tokens on the ground: {2})\n", reward.currentHappiness, partial, Object.FindObjectsOfType<Happiness>().Length);
			List<string> residents = ResidentView.allResidents.Select(r => watch.Name(r) + " at " + Tile(r.GetCurrentTile()) + " " + Doing(r) + Hidden(r.GetComponent<Renderer>())).ToList();
			sb.Append("residents (").Append(residents.Count).Append("): ").Append(string.Join("; ", residents)).Append('\n');
			if (watch._edgesWalked > 0)
				sb.Append("walked so far: ").Append(watch._edgesWalked).Append(" tile edges, ").Append(watch._forbiddenEdges).Append(" of them between two road, rail or river tiles\n");
			List<string> vehicles = VehicleView.allVehicles.Select(v => watch.Name(v) + " -> " + Tile(v.GetTargetTile()) + Hidden(v.GetComponent<Renderer>())).ToList();
			sb.Append("vehicles (").Append(vehicles.Count).Append("): ").Append(string.Join("; ", vehicles)).Append('\n');
			foreach (BuildingView crossing in BuildingView.allBuildings.Where(b => b != null && b.recipe != null && b.recipe.id == "030"))
				sb.Append("crossing at ").Append(Tile(crossing.parentTile)).Append(": ").Append(watch._states.ContainsKey(crossing) ? watch._states[crossing] : "?").Append('\n');
			List<ThoughtBubbleView> bubbles = Bubbles();
			for (int i = 0; i < bubbles.Count; i++)
				sb.Append("bubble ").Append(i + 1).Append(": ").Append(Describe(bubbles[i])).Append('\n');
			// Counts buildings whose Renderer is not visible, and sums the disabled Behaviours
			// under them.
			List<BuildingView> hidden = BuildingView.allBuildings.Where(b => b != null && b.GetComponent<Renderer>() != null && !b.GetComponent<Renderer>().isVisible).ToList();
			sb.Append("buildings off screen: ").Append(hidden.Count).Append(hidden.Count == 0 ? "" : " (" + hidden.Sum(b => b.GetComponentsInChildren<Behaviour>().Count(x => !x.enabled)) + " parts paused)").Append('\n');
			// Each wave count becomes an event, such as "Abc #3 waved 2 times". Clearing both
			// lists after this means each report covers only what happened since the previous one.
			watch._events.AddRange(watch._waves.Select(w => w.Key + " waved " + w.Value + (w.Value == 1 ? " time" : " times")));
			if (watch._events.Count > 0)
				sb.Append("since last look: ").Append(string.Join("; ", watch._events)).Append('\n');
			watch._events.Clear();
			watch._waves.Clear();
			return sb.ToString().TrimEnd();
		}

		private static string Doing(ResidentView resident)
		{
			if (resident.interactingWithBuilding)
				return resident.transform.localScale == Vector3.zero ? "inside" : "going in";
			Transform umbrella = resident.transform.Find("UmbrellaWalk");
			string extra = umbrella.gameObject.activeSelf ? " under an umbrella" : "";
			return (resident.GetComponent<AvatarNavAgent>().enabled ? "walking" : "standing") + extra;
		}

		// Off screen: the parts that pause.
		private static string Hidden(Renderer renderer)
		{
			// A missing or visible renderer adds nothing to the line.
			if (renderer == null || renderer.isVisible)
				return "";
			int paused = renderer.GetComponentsInChildren<Behaviour>().Count(b => !b.enabled);
			return " (off screen, " + paused + " parts paused)";
		}

		private string Name(Object thing)
		{
			string name;
			if (!_names.TryGetValue(thing, out name))
			{
				ResidentView resident = thing as ResidentView;
				// Residents are named by identity and other objects by their name without
				// "(Clone)" and "Vehicle"; for example "VehicleBus(Clone)" seen after three others
				// becomes "Bus #4".
				name = (resident != null ? resident.identity.ToString() : thing.name.Replace("(Clone)", "").Replace("Vehicle", "")) + " #" + (_names.Count + 1);
				_names[thing] = name;
			}
			return name;
		}

		public static string WithArticle(string name)
		{
			// Only upper-case vowels get "an": "Ambulance" gives "an Ambulance", while "apple"
			// gives "a apple".
			return ("AEIOU".IndexOf(name[0]) >= 0 ? "an " : "a ") + name;
		}

		private static bool Travelled(TileView tile, VehicleType type)
		{
			// A tile is travelled only if it has a building with a recipe that allows the given
			// vehicle type.
			return tile.building != null && tile.building.recipe != null && Recipe.CanBeTraveledByType(tile.building.recipe, type);
		}

		private static string Building(TileView tile)
		{
			// Falls back to the word "building" when the tile has no building or recipe.
			return (tile != null && tile.building != null && tile.building.recipe != null ? tile.building.recipe.name : "building") + " at " + Tile(tile);
		}

		private static string Tile(TileView tile)
		{
			return tile == null ? "?" : tile.rowIndex + "," + tile.colIndex;
		}
	}
}

// The "CityView" scene's part for the sky, decorations, rain and day and night (built after the city itself), its prefabs and the commands tapsky, deco, realwait and sky.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CityBuildersHost
{
	/// <summary>
	/// Builds the sky onto a city scene that CityViewScene.Build has already made, and registers
	/// the prefabs and console commands that place, inspect and wait on sky decorations.
	/// </summary>
	public static class CityViewSky
	{
		// How far in front of the camera the sky's plane stands, in front of the city.
		private const float SkyDistance = 2f;
		/// <summary>
		/// The invariant culture makes commands parse "1.5" and print numbers with a point whatever
		/// the machine's locale is.
		/// </summary>
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		private static IEnumerable<AirElementType> Decorations
		{
			// Enum.GetValues lists an aliased value once per name, so Distinct keeps one button
			// and one prefab per value. BuildDrawer and RegisterPrefabs both iterate this
			// sequence, so drawer buttons and prefab paths line up.
			get { return Enum.GetValues(typeof(AirElementType)).Cast<AirElementType>().Where(t => t != AirElementType.Empty).Distinct(); }
		}

		public static void Build()
		{
			// Camera.main has to exist already: CameraRail in CityViewScene puts it on the cart.
			Camera camera = Camera.main;
			CityViewController city = Object.FindObjectOfType<CityViewController>();
			// Disco and background hang under this root so they turn with the sky root. Without a
			// controller, the camera's parent (its cart) is used instead.
			Transform root = city != null && city.skyRootTrans != null ? city.skyRootTrans : camera.transform.parent;
			Light light = Object.FindObjectOfType<Light>();
			// An existing light is reused and only recoloured, so running Build twice does not
			// stack lights.
			if (light == null)
				light = Scenes.Child(null, "Directional Light", false).AddComponent<Light>();
			light.color = new Color(1f, 0.96f, 0.86f);

			// The sky: a plane across the view, its collider on only while a decoration is picked, and the borders
			// past its left and right edges, behind the decorations, where they wrap around.
			float height = camera.orthographic ? 2f * camera.orthographicSize : 2f * SkyDistance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float width = height * camera.aspect;
			// CityViewScene already made a SkyView under SkyRoot, so that object is reused and
			// moved onto the cart here.
			GameObject sky = GameObject.Find("SkyView") ?? Scenes.Child(null, "SkyView", false);
			sky.transform.SetParent(camera.transform.parent, false); // on the camera's cart: across the view wherever the cart goes
			sky.transform.position = camera.transform.position + camera.transform.forward * SkyDistance;
			// Position and rotation are set in world space after the reparenting, so they override
			// whatever local values the object kept.
			sky.transform.rotation = camera.transform.rotation;
			SkyView skyView = Get<SkyView>(sky);
			// Get reuses the collider CityViewScene added and resizes it from 20×10 to the view's
			// own width and height.
			Get<BoxCollider>(sky).size = new Vector3(width, height, 0.01f);
			Get<SkyTrigger>(sky);
			foreach (int side in new[] { -1, 1 })
			{
				GameObject border = Scenes.Child(sky, side < 0 ? "SkyViewBorderLeft" : "SkyViewBorderRight", false);
				border.AddComponent<SkyViewBorder>();
				BoxCollider box = border.AddComponent<BoxCollider>();
				// The box is 10 wide, so this centre puts its inner edge 0.05 past the sky's edge.
				// With a width of 4.11 the centre is at x = ±7.105 and the inner edge at ±2.105.
				// In z the box spans from the plane to 0.35 toward the camera.
				box.center = new Vector3(side * (width / 2f + 5.05f), 0f, -0.175f);
				box.size = new Vector3(10f, 20f, 0.35f);
			}

			CloudSkyView clouds = Scenes.Child(sky, "CloudSky", false).AddComponent<CloudSkyView>();
			clouds.transform.localPosition = new Vector3(0f, 0f, 0.2f);
			// The three clouds sit at x = −w/3, 0 and +w/3 at a quarter height. The two rain
			// clouds below sit at ±w/4 at a third height. All are 0.2 behind the sky plane.
			for (int i = 0; i < 3; i++)
				clouds.clouds.Add(Quad(clouds.gameObject, "Cloud" + i, new Vector3((i - 1) * width / 3f, height / 4f, 0f), Color.white));
			for (int i = 0; i < 2; i++)
				clouds.rainClouds.Add(Quad(clouds.gameObject, "RainCloud" + i, new Vector3((i - 0.5f) * width / 2f, height / 3f, 0f), new Color(0.55f, 0.55f, 0.65f)));

			ShootingStarsView shootingStars = Scenes.Child(sky, "ShootingStars", false).AddComponent<ShootingStarsView>();
			// The shooting stars start from the top edge of the sky, at height/2.
			shootingStars.transform.localPosition = new Vector3(0f, height / 2f, 0.1f);
			shootingStars.origin = shootingStars.transform;

			DiscoView disco = Scenes.Child(root != null ? root.gameObject : null, "Disco", false).AddComponent<DiscoView>();
			Ground ground = Object.FindObjectOfType<Ground>();
			// Without a Ground in the scene, the disco gets no ground renderer.
			disco.ground = ground != null ? ground.GetComponentInChildren<Renderer>() : null;
			disco.light = light;
			disco.underground = new Material(Shader.Find("Underground"));
			disco.discoBall = Scenes.Child(disco.gameObject, "DiscoBall", false).transform;
			disco.discoBall.localPosition = new Vector3(0f, 1f, 0f);
			disco.discoLights = Scenes.Child(disco.gameObject, "DiscoLights", false).AddComponent<Projector>();
			disco.discoLights.material = new Material(Shader.Find("Projector"));

			// The sky's colours far behind the city: the gradient's top and bottom, and the stars, clear by day.
			SkyBackgroundView background = Scenes.Child(root != null ? root.gameObject : null, "SkyBackground", false).AddComponent<SkyBackgroundView>();
			// This is placed in world space once, 100 units along the camera's view at build time.
			// After that it follows the root, not the cart.
			background.transform.position = camera.transform.position + camera.transform.forward * 100f;
			background.transform.rotation = camera.transform.rotation;
			background.top = Quad(background.gameObject, "Top", Vector3.zero, Color.white);
			// Both gradient colours go on the top quad's material, and Describe reads them back
			// from it.
			background.top.sharedMaterial.SetColor("_TopColor", new Color32(90, 180, 255, 255));
			background.top.sharedMaterial.SetColor("_BottomColor", new Color32(190, 235, 255, 255));
			background.bottom = Quad(background.gameObject, "Bottom", Vector3.zero, Color.white);
			background.stars = Scenes.Child(background.gameObject, "Stars", false).AddComponent<SpriteRenderer>();
			background.stars.color = new Color(1f, 1f, 1f, 0f);
			background.light = light;
			background.discoView = disco;
			background.shootingStarsView = shootingStars;

			// This runs last and needs a CityViewController unless a DecorationSideBar object
			// already exists.
			BuildDrawer(city);
		}

		// The decoration drawer on the HUD: its button, the sliding drawer with a button for each decoration.
		private static void BuildDrawer(CityViewController city)
		{
			// A bar found by name is reused; otherwise a new one goes on the controller's main
			// canvas.
			GameObject bar = GameObject.Find("DecorationSideBar") ?? Scenes.Child(city.mainUICanvas.gameObject, "DecorationSideBar");
			DecorationSideBarView view = Get<DecorationSideBarView>(bar);
			Button open = Scenes.Add<Button>(bar, "DecorationButton");
			open.onClick.AddListener(view.DecorationSideBarClick);
			view.decorationButton = open.gameObject;
			view.drawer = Scenes.Child(bar, "Drawer");
			view.scrollRect = Scenes.Add<ScrollRect>(view.drawer, "ScrollView");
			view.scrollRect.onValueChanged.AddListener(view.OnScrollRectValueChanged);
			view.downSymbol = Scenes.Add<Image>(view.drawer, "DownSymbol");
			view.decorationSideBarAnimation = Get<Animation>(bar);
			// Both clips last 0.5 s. Opening plays the default clip; closing is looked up by the
			// name it is added under.
			view.decorationSideBarAnimation.clip = new AnimationClip { name = "DecorationSideBarOpen", length = 0.5f };
			view.decorationSideBarAnimation.AddClip(new AnimationClip { name = "DecorationSideBarClose", length = 0.5f }, "DecorationSideBarClose");
			GameObject content = Scenes.Child(view.scrollRect.gameObject, "Content");
			view.scrollRect.content = content.GetComponent<RectTransform>();
			view.allButtonViews = new List<AirElementMenuButtonView>();
			foreach (AirElementType type in Decorations)
			{
				// Each button is named after its enum value, and Deco finds buttons by that same
				// name.
				AirElementMenuButtonView button = Scenes.Add<AirElementMenuButtonView>(content, type.ToString());
				button.airElementType = type;
				button.gameObject.AddComponent<Button>().onClick.AddListener(button.ButtonClick);
				button.buttonBackground = Scenes.Add<Image>(button.gameObject, "Background");
				button.buttonImage = Scenes.Add<Image>(button.gameObject, "Image");
				button.quantityBadge = Scenes.Add<Image>(button.gameObject, "Quantity");
				button.quantityLabel = Scenes.Add<Text>(button.quantityBadge.gameObject, "Label");
				button.getFreeBanner = Scenes.Add<Image>(button.gameObject, "GetFree");
				button.lockedBadge = Scenes.Add<Image>(button.gameObject, "Locked");
				view.allButtonViews.Add(button);
			}
		}

		public static void RegisterPrefabs()
		{
			foreach (AirElementType type in Decorations)
			{
				// The lambda captures the loop variable, and C# foreach gives each iteration its
				// own copy. So every prefab builder keeps its own type.
				Scenes.Prefab("Prefabs/AirObjects/" + type, root =>
				{
					root.AddComponent<AirObjectView>().airElementType = type;
					// Only types whose names start with "Airplane" get the Airplane behaviour.
					if (type.ToString().StartsWith("Airplane"))
						root.AddComponent<Airplane>();
					root.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.2f, 0.05f);
					root.AddComponent<AirObjectTrigger>();
					Scenes.Child(root, "Sprite", false).AddComponent<SpriteRenderer>();
				});
			}
			Scenes.Prefab("Prefabs/Weather/RainEmitter", root =>
			{
				ParticleSystem rain = Scenes.Child(root, "Rain", false).AddComponent<ParticleSystem>();
				// Describe reports this rate while the emitter exists.
				rain.emissionRate = 200f;
				root.AddComponent<Rainfall>().rainParticleSystem = rain;
			});
			Scenes.Prefab("Prefabs/Stars/ShootingStar", root =>
			{
				ShootingStarView star = root.AddComponent<ShootingStarView>();
				star.star = Scenes.Child(root, "Star", false);
				star.star.AddComponent<SpriteRenderer>();
				star.particles = Scenes.Child(root, "Particles", false);
				star.particles.AddComponent<ParticleSystem>();
			});
			Scenes.Prefab("Prefabs/Buildings/004_Skyscraper", root =>
			{
				GameObject model = Scenes.Child(root, "Skyscraper", false);
				Skyscraper skyscraper = model.AddComponent<Skyscraper>();
				skyscraper.renderer = model.AddComponent<MeshRenderer>();
				// ToggleTexture switches every 0.5 s. Each texture list holds two 1×1 textures
				// named by Textures, such as SkyscraperLightOn0 and SkyscraperLightOn1.
				model.AddComponent<ToggleTexture>().interval = 0.5f;
				skyscraper.skyscaperLightOnTextures = Textures("SkyscraperLightOn", 2);
				skyscraper.skyscaperLightOffTextures = Textures("SkyscraperLightOff", 2);
			});
			Scenes.Prefab("Prefabs/Buildings/018_Pond", root =>
			{
				Scenes.Child(root, "Pond", false).AddComponent<MeshRenderer>();
				// The wave prefab is loaded through Resources by the path registered just below.
				Scenes.Child(root, "Puddle", false).AddComponent<PuddleOfJuice>().waterWavePrefab = Resources.Load<GameObject>("Prefabs/Shared/WaterWave");
			});
			// The puddle's wave (a prefab only the puddle refers to): its texture runs through once.
			Scenes.Prefab("Prefabs/Shared/WaterWave", root =>
			{
				GameObject wave = Scenes.Child(root, "Wave", false);
				wave.AddComponent<MeshRenderer>();
				ToggleTexture toggle = wave.AddComponent<ToggleTexture>();
				// With loop off, the four frames WaterWave0 to WaterWave3 play once.
				toggle.loop = false;
				toggle.textures = Textures("WaterWave", 4);
			});

			Commands.Add("tapsky", TapSky);
			Commands.Add("deco", Deco);
			Commands.Add("realwait", RealWait);
			Commands.Add("sky", args => Describe());
		}

		// A tap on the screen point (pixels from the bottom left): the pointer goes down and up through the engine's input.
		private static string TapSky(string[] args)
		{
			// Needs two numeric arguments; a missing one throws an index error.
			Vector3 point = new Vector3(float.Parse(args[0], Inv), float.Parse(args[1], Inv), 0f);
			// Taken before the tap, so the new decoration can be told apart from those already
			// there.
			List<AirObjectView> before = SkyView.Instance != null ? SkyView.Instance.allAirObjects : new List<AirObjectView>();
			// The button is held down for exactly one frame. Then 0.1 s after the release gives
			// the game time to place the decoration.
			Input.SetMouse(point, true);
			GameHost.Run(GameHost.FrameTime);
			Input.SetMouse(point, false);
			GameHost.Run(0.1f);
			// Only the first decoration not in the snapshot is reported.
			AirObjectView placed = SkyView.Instance != null ? SkyView.Instance.allAirObjects.FirstOrDefault(a => !before.Contains(a)) : null;
			if (placed != null)
				return "placed " + Decoration(placed);
			RaycastHit hit;
			// When nothing was placed, a ray from the main camera through the same point names the
			// collider in the way.
			return "no decoration placed; the tap reached " + (Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit) ? hit.collider.name : "nothing");
		}

		// A tap on the drawer's button for that decoration (the drawer must be open).
		private static string Deco(string[] args)
		{
			AirElementMenuButtonView button = Object.FindObjectsOfType<AirElementMenuButtonView>()
				.FirstOrDefault(b => b.isActiveAndEnabled && b.airElementType.ToString() == args[0]);
			if (button == null)
				return "no button " + args[0] + " shown";
			// Invoking onClick directly runs the button's handler without any pointer events.
			button.GetComponent<Button>().onClick.Invoke();
			GameHost.Run(0.1f);
			return ButtonState(button) + "; picked " + CityViewCommands.Get<ElementSelector>().GetSelectedAirElement();
		}

		// Runs the game that long keeping pace with the clock, for what the game times by the clock (the rain).
		private static string RealWait(string[] args)
		{
			double seconds = double.Parse(args[0], Inv);
			Stopwatch clock = Stopwatch.StartNew();
			// The loop runs whole frames while their total stays within the requested seconds. For
			// example, with a FrameTime of 0.1 and a wait of 0.3, the epsilon keeps the third
			// frame that rounding would push just past 0.3. A quit request ends the loop early.
			for (int frame = 1; frame * GameHost.FrameTime <= seconds + 1e-6 && !GameHost.QuitRequested; frame++)
			{
				GameHost.Run(GameHost.FrameTime);
				// This is how far the frame's scheduled time is ahead of the clock, in
				// milliseconds. The loop sleeps only when ahead; when behind, it runs the next
				// frame at once without catching up.
				int ahead = (int)(frame * GameHost.FrameTime * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0)
					Thread.Sleep(ahead);
			}
			// Null means the command prints nothing.
			return null;
		}

		// What the player sees of the sky: day or night, rain, colours, stars, the drawer and the decorations.
		private static string Describe()
		{
			SkyBackgroundView background = Object.FindObjectOfType<SkyBackgroundView>();
			if (background == null || SkyView.Instance == null)
				return "no sky";
			RainTimer rainTimer = CityViewCommands.Get<RainTimer>();
			// The private field is read by reflection and must hold an int of Unix seconds.
			// Subtracting the current Unix time gives seconds until the next rain; a past time is
			// shown as 0.
			int nextRain = (int)typeof(RainTimer).GetField("timeOfNextRain", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rainTimer)
				- (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			// GameObject.Find sees only active objects, so an inactive emitter counts as absent.
			GameObject emitter = GameObject.Find("RainEmitter");
			CloudSkyView clouds = Object.FindObjectOfType<CloudSkyView>();
			Skyscraper skyscraper = Object.FindObjectOfType<Skyscraper>();
			DecorationSideBarView bar = DecorationSideBarView.Instance;
			List<string> lines = new List<string>
			{
				CityViewCommands.Get<DayTimer>().dayOrNight + ": sky " + Rgb(background.top.material.GetColor("_TopColor")) + "/" + Rgb(background.top.material.GetColor("_BottomColor"))
					+ ", light " + Rgb(background.light.color) + ", stars " + background.stars.color.a.ToString("0.00", Inv)
					+ ", shooting stars " + Object.FindObjectsOfType<ShootingStarView>().Length
					+ (skyscraper != null ? ", skyscraper windows " + string.Join("/", skyscraper.GetComponent<ToggleTexture>().textures.Select(t => t.name)) : ""),
				"rain: " + (rainTimer.IsRaining() ? "raining" : "dry") + (emitter != null ? ", emitter " + emitter.GetComponentInChildren<ParticleSystem>().emissionRate.ToString("0", Inv) : "")
					+ ", clouds " + Rgb(clouds.clouds[0].material.color) + (clouds.rainClouds[0].enabled ? ", rain clouds " + clouds.rainClouds[0].material.color.a.ToString("0.00", Inv) : "")
					+ (rainTimer.IsRaining() ? "" : ", next rain in " + Math.Max(0, nextRain) + "s"),
				"drawer " + (bar != null && bar.drawer.activeSelf ? "open" : "closed") + ", picked " + CityViewCommands.Get<ElementSelector>().GetSelectedAirElement()
					+ (bar != null ? ": " + string.Join(", ", bar.allButtonViews.Select(ButtonState)) : ""),
				"decorations: " + string.Join("; ", SkyView.Instance.allAirObjects.Select(Decoration))
			};
			return string.Join("\n", lines);
		}

		private static string Decoration(AirObjectView air)
		{
			Vector3 p = air.transform.localPosition;
			// Local coordinates are relative to the decoration's parent, printed with two decimals
			// and followed by its remaining seconds.
			return air.airElementType + " (" + p.x.ToString("0.00", Inv) + "," + p.y.ToString("0.00", Inv) + ") " + air.secondsLeft + "s";
		}

		private static string ButtonState(AirElementMenuButtonView b)
		{
			// A shown video banner wins over a locked badge, which wins over the count. A negative
			// quantity reads "free", so quantity −1 gives "free" and 3 gives "3".
			string state = b.getFreeBanner.gameObject.activeSelf ? "video" : b.lockedBadge.gameObject.activeSelf ? "locked" : b.quantity < 0 ? "free" : b.quantity.ToString();
			return b.airElementType + " " + state;
		}

		private static string Rgb(Color c)
		{
			// The Color32 conversion rounds each channel to 0–255. The light colour (1, 0.96,
			// 0.86) becomes 255, 245, 219, printed as "#fff5db".
			return "#" + ((Color32)c).r.ToString("x2") + ((Color32)c).g.ToString("x2") + ((Color32)c).b.ToString("x2");
		}

		private static T Get<T>(GameObject go) where T : Component
		{
			T component = go.GetComponent<T>();
			// Reusing an existing component avoids adding a second one when an object is already
			// set up.
			return component != null ? component : go.AddComponent<T>();
		}

		private static Renderer Quad(GameObject parent, string name, Vector3 position, Color color)
		{
			GameObject go = Scenes.Child(parent, name, false);
			go.transform.localPosition = position;
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			// Each quad gets a material of its own, so setting one colour does not change the
			// others.
			renderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { color = color };
			return renderer;
		}

		private static List<Texture> Textures(string name, int count)
		{
			return Enumerable.Range(0, count).Select(i => (Texture)new Texture2D(1, 1) { name = name + i }).ToList();
		}

		// What the EventTrigger on the sky does: passes the pointer events on to SkyView's handlers.
		private class SkyTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
		{
			/// <summary>
			/// SkyView is looked up on every event, so it must sit on the same object; Build adds
			/// it there.
			/// </summary>
			public void OnPointerDown(PointerEventData data) { GetComponent<SkyView>().OnPointerDown(); }
			public void OnPointerUp(PointerEventData data) { GetComponent<SkyView>().OnPointerUp(); }
			public void OnBeginDrag(PointerEventData data) { GetComponent<SkyView>().OnBeginDrag(); }
			public void OnDrag(PointerEventData data) { GetComponent<SkyView>().OnDrag(data); }
			public void OnEndDrag(PointerEventData data) { GetComponent<SkyView>().OnEndDrag(data); }
		}

		// The same on a decoration: a tap punches it, a drag turns the city.
		private class AirObjectTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler
		{
			/// <summary>
			/// The prefab builder adds AirObjectView to the same root, so the lookup finds it.
			/// </summary>
			public void OnPointerDown(PointerEventData data) { GetComponent<AirObjectView>().OnPointerDown(); }
			public void OnPointerUp(PointerEventData data) { GetComponent<AirObjectView>().OnPointerUp(); }
			public void OnBeginDrag(PointerEventData data) { GetComponent<AirObjectView>().OnBeginDrag(); }
			public void OnDrag(PointerEventData data) { GetComponent<AirObjectView>().OnDrag(data); }
		}
	}
}

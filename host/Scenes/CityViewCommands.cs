// The city view's commands: open a city, pick a tool, tap a tile, drag and scroll the city, and what the player sees of it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using strange.extensions.context.impl;
using TabTale;
using TabTale.CameraControl;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CityBuildersHost
{
	public static class CityViewCommands
	{
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static void Register()
		{
			Commands.Add("open", Open);
			Commands.Add("tool", args => Tool(args[0]));
			Commands.Add("tap", args => Tap(int.Parse(args[0]), int.Parse(args[1])));
			Commands.Add("drag", args => Drag(float.Parse(args[0], Inv)));
			Commands.Add("scroll", args => Scroll(float.Parse(args[0], Inv)));
			Commands.Add("city", args => City(args.Length > 0 && args[0] == "all"));
		}

		public static T Get<T>()
		{
			return ((CrossContext)GameApplication.Instance.ModuleContainer.Get<StrangeRoot>().context).injectionBinder.GetInstance<T>();
		}

		// Choosing a city the player's way (index -1: the demo city): Play on the main menu or the back button in a city,
		// then, once the city select screen has faded in and the window responds, a tap on it; the game's choice follows.
		private static string Open(string[] args)
		{
			string window = args[0] == "-1" ? "DemoCity" : "City" + args[0], popups = Popups(new StringBuilder());
			if (popups.Length > 0)
				return "a popup covers the screen\n" + popups.TrimEnd();
			if (CitySelectController.Instance == null)
			{
				Button way = CitySelectScene.Find(CityViewController.Instance != null ? "BackButton" : "Play");
				string said = way == null ? "no Play or back button shown" : CitySelectScene.Tap(way);
				if (said != null)
					return said;
			}
			Until(() => CitySelectController.Instance != null && CitySelectController.Instance.titleTrans.GetComponent<Image>().color.a >= 1f, 20f);
			GameHost.Run(0.2f);
			Until(() => CitySelectScene.Find(window)?.isActiveAndEnabled == true, 1f);
			Button button = CitySelectScene.Find(window);
			string tapped = button == null ? "no window " + window : CitySelectScene.Tap(button);
			tapped = tapped == null ? null : window + ": " + tapped;
			if (tapped == null)
				Until(() => SceneManager.GetActiveScene().name == "CityView" || StorePopupView.IsShown, 5f);
			if (SceneManager.GetActiveScene().name != "CityView")
				return (tapped != null ? tapped + "; " : "") + "no city opened" + Popups(new StringBuilder("\n")).TrimEnd();
			GameHost.Run(1f);
			return City(true);
		}

		// Runs frames until done, at most for that long.
		private static void Until(Func<bool> done, float seconds)
		{
			for (float t = 0f; t < seconds && !done(); t += GameHost.FrameTime)
				GameHost.Run(GameHost.FrameTime);
		}

		// A tap on a tool button in the menu at the bottom.
		private static string Tool(string name)
		{
			GroundElementMenuButtonView button = GroundElementMenuView.Instance.allButtonViews.FirstOrDefault(b => string.Equals(b.elementType.ToString(), name, StringComparison.OrdinalIgnoreCase));
			if (button == null)
				return "no tool " + name + "; the tools: " + string.Join(", ", CityViewScene.Tools);
			ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			GameHost.Run(0.1f);
			return Tools();
		}

		// Pointer down and up on the tile's screen point: the event system raycasts the tile's collider.
		private static string Tap(int row, int col)
		{
			TileView tile = Ground.Instance[row, col];
			Vector3 point = Camera.main.WorldToScreenPoint(tile.transform.position);
			RaycastHit hit;
			if (point.z <= 0f || point.x < 0f || point.y < 0f || point.x > Screen.width || point.y > Screen.height
				|| !Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit))
				return "tile " + row + "," + col + " is out of view (drag to turn the city)";
			if (hit.collider.gameObject != tile.gameObject)
				return "tile " + row + "," + col + " is hidden behind " + hit.collider.name;
			Input.SetMouse(point, true);
			GameHost.Run(GameHost.FrameTime);
			Input.SetMouse(point, false);
			GameHost.Run(0.1f);
			return null;
		}

		// Press in the middle of the screen, move dx pixels to the side over ten frames, letting go while still moving: a
		// flick, after which the city goes on turning.
		private static string Drag(float dx)
		{
			CityViewController city = CityViewController.Instance;
			float before = city.currentRotation.z;
			Vector3 start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			for (int i = 0; i <= 10; i++)
			{
				Input.SetMouse(start + new Vector3(dx * i / 10f, 0f, 0f), i < 10);
				GameHost.Run(GameHost.FrameTime);
			}
			return string.Format(Inv, "turned {0:0.0}° -> {1:0.0}° at release", before, city.currentRotation.z);
		}

		// The mouse wheel over the city, for one frame: what it changed of the camera cart's place on its rail.
		private static string Scroll(float dy)
		{
			CameraCart cart = Object.FindObjectOfType<CameraCart>();
			float before = cart.PositionInCurve;
			Input.SetMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f), false);
			Input.SetMouseScroll(new Vector2(0f, dy));
			GameHost.Run(GameHost.FrameTime);
			Input.SetMouseScroll(Vector2.zero);
			GameHost.Run(0.1f);
			return string.Format(Inv, "cart at {0:0.###} -> {1:0.###}; camera at {2}", before, cart.PositionInCurve, cart.transform.position);
		}

		// The city as the player sees it: level and happiness, the view, (all: the ground and decorations,) the tools, the
		// buildings, popups.
		public static string City(bool all)
		{
			CityViewController city = CityViewController.Instance;
			if (city == null || Ground.Instance == null)
				return "no city open";
			StringBuilder sb = new StringBuilder();
			RewardButtonView reward = city.rewardButtonView;
			sb.AppendFormat(Inv, "city {0}: level {1}, happiness {2}{3}; turned {4:0.0}°, camera cart at {5:0.##}, facing column {6}{7}\n", city.cityIndex,
				reward.cityLevelText.text, reward.currentHappiness, reward.happinessMeterObj.activeInHierarchy ? "" : " (meter hidden)", city.currentRotation.z,
				Object.FindObjectOfType<CameraCart>().PositionInCurve, FacingColumn(), Time.timeScale == 0f ? " (game paused)" : "");

			Ground ground = Ground.Instance;
			IEnumerable<TileView> tiles = ground.tileRingList.SelectMany(r => r);
			if (all)
				Land(sb, ground, tiles);
			sb.Append(Tools()).Append('\n');
			if (city.restoreMaterialsSecondsLeft > 0)
				sb.Append("tools restock in ").Append(TimeSpan.FromSeconds(city.restoreMaterialsSecondsLeft)).Append('\n');
			if (all && DecorationSideBarView.Instance != null)
				sb.Append("decorations: ").Append(string.Join(", ", DecorationSideBarView.Instance.allButtonViews.Select(b => b.airElementType + " " + b.quantity)))
					.Append("; in the sky: ").Append(SkyView.Instance == null ? 0 : SkyView.Instance.allAirObjects.Count).Append('\n');
			List<string> built = tiles.Select(Describe).Where(d => d != null).ToList();
			sb.Append("buildings (").Append(built.Count).Append("): ").Append(string.Join("; ", built)).Append('\n');
			Happiness[] tokens = Object.FindObjectsOfType<Happiness>();
			if (tokens.Length > 0)
				sb.Append("happiness tokens at (screen points): ").Append(string.Join(" ", tokens.Select(h => Camera.main.WorldToScreenPoint(h.transform.position))
					.Select(p => string.Format(Inv, "{0:0},{1:0}", p.x, p.y)))).Append('\n');
			return Popups(sb).TrimEnd();
		}

		// The popups shown.
		private static string Popups(StringBuilder sb)
		{
			foreach (Transform popup in GameObject.Find("PopupCanvas").transform)
				if (popup.gameObject.activeInHierarchy)
					sb.Append("popup: ").Append(popup.name).Append(' ').Append(string.Join(" | ", popup.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text.Trim()))).Append('\n');
			return sb.ToString();
		}

		// The tiles' colours, the locked columns and the For Sale signs.
		private static void Land(StringBuilder sb, Ground ground, IEnumerable<TileView> tiles)
		{
			Color32[] colors = ground.GroundMesh.SuperMeshColors;
			sb.Append("ground: ").Append(tiles.Count()).Append(" tiles in ").Append(ground.tileRingList.Count).Append(" rows; colours ")
				.Append(string.Join(", ", tiles.GroupBy(t => Rgb(colors[t.upperLeftIndex])).Select(g => g.Key + " x" + g.Count()))).Append('\n');
			List<int> locked = Enumerable.Range(0, Ground.tileColCount).Where(c => ground.IsLockedTile(4, c)).ToList();
			sb.Append("locked columns: ").Append(locked.Count == 0 ? "none" : locked.First() + "-" + locked.Last()).Append("; For Sale signs at ")
				.Append(string.Join(" ", tiles.Where(t => t.buildingRootTransform.Cast<Transform>().Any(c => c.name.StartsWith("ForSale"))).Select(t => t.rowIndex + "," + t.colIndex))).Append('\n');
		}

		// The tools with their counts, badges and the one selected.
		private static string Tools()
		{
			ElementSelector selector = CityViewController.Instance.elementSelector;
			return "tools: " + string.Join(", ", GroundElementMenuView.Instance.allButtonViews.Select(b => b.elementType + " " + (b.quantity < 0 ? "unlimited" : b.quantity.ToString())
				+ (b.getFreeBanner.gameObject.activeSelf ? " (locked: free video)" : b.lockedBadge.gameObject.activeSelf ? " (locked)" : b.countdownBG.gameObject.activeSelf ? " (locked: restock " + b.countdownText.text + ")" : "")))
				+ "; selected: " + (selector.IsElementSelected() ? selector.GetSelectedElement().ToString() : "none");
		}

		// A tile's building, what it is turning into and its effects; null for an empty tile.
		private static string Describe(TileView tile)
		{
			List<string> parts = new List<string>();
			BuildingView building = tile.building;
			if (building != null && building.recipe != null && !building.IsBeingDemolished())
				parts.Add(building.recipe.name + (building.recipe.group == Recipe.RecipeGroup.Junk1 ? " (junk)" : ""));
			if (tile.queuedRecipe != null)
				parts.Add(string.Format(Inv, "-> {0} in {1:0}s", tile.isQueuedRecipeSpecial ? "the merged building" : tile.queuedRecipe.name, tile.queuedSecondsLeft));
			if (tile.specialBuildingMainTile != null && tile.specialBuildingMainTile != tile)
				parts.Add("part of the building at " + tile.specialBuildingMainTile.rowIndex + "," + tile.specialBuildingMainTile.colIndex);
			if (tile.transform.Find("invalidParticle") != null)
				parts.Add("(invalid!)");
			if (tile.buildingRootTransform.Find("constructionEffect") != null)
				parts.Add("(dust)");
			return parts.Count == 0 ? null : tile.rowIndex + "," + tile.colIndex + " " + string.Join(" ", parts);
		}

		// The column at the top of the view: the camera's angle around the axis.
		private static int FacingColumn()
		{
			Vector3 p = Camera.main.transform.position;
			float angle = Mathf.Repeat(Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg, 360f);
			return Mathf.FloorToInt(angle / (360f / Ground.tileColCount)) % Ground.tileColCount;
		}

		private static string Rgb(Color32 c)
		{
			return c.r + "," + c.g + "," + c.b;
		}
	}
}

/*
 * Drives the city view end to end through the text commands of the TestGame base. Boot starts the
 * game, Run sends commands such as open, tool, tap, wait, drag, press and pause and returns their
 * text, and the asserts then read the scene's singletons. Open writes the tutorial state and city
 * 0's saved data through models from CityViewCommands.Get, saves them and only then opens the
 * city, so the view is built from that state. Tile, Tool and Built read the open ground and tool
 * menu, so they work only after an open. A few tests reach into the interstitial manager,
 * PlayerPrefs or the host's log directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CityBuildersHost;
using TabTale;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace CityBuilders.Tests
{
	public class CityViewTests : TestGame
	{
		/// <summary>
		/// Billing stub that reports every item as bought and every purchase as done, and restores
		/// nothing; the interstitial test swaps it in to act as a paying player.
		/// </summary>
		private class PaidBilling : IBillingService
		{
			public bool IsPurchased(string iapId) { return true; }
			public bool PurchaseItem(string iapId) { return true; }
			public IList<string> RestorePurchases() { return new List<string>(); }
		}

		// A player past the tutorial opens city 0 (the same residents every time), saved with these tiles (a city with
		// nothing built counts as new), tool counts (menu order: Destroy first) and decorations.
		private void Open(string platform = null, List<int> tools = null, string[] ground = null, string[] air = null)
		{
			Boot(platform);
			// Seeded after Boot and before the city opens, so the random draws made while the city
			// opens repeat from run to run.
			UnityEngine.Random.InitState(5);
			TutorialStateModel tutorial = CityViewCommands.Get<TutorialStateModel>();
			tutorial.CurrentTutorial = 4;
			tutorial.IsFinished = true;
			CityStateModel cities = CityViewCommands.Get<CityStateModel>();
			cities.AddCity();
			CityData city = cities.GetCity(0);
			city.level = 1;
			// Entries read row, column and recipe id, as the Tile(row, col) and Built lookups in
			// the tests show; the array is copied into a fresh list for the city.
			city.ground = new List<string>(ground ?? new[] { "7,0,009" });
			city.air = new List<string>(air ?? new string[0]);
			city.groundQuantities = tools;
			// Saved before "open 0" so that the open reads the state just set.
			cities.Save_();
			Run("open 0");
		}

		/// <summary>
		/// Indexed by ring row, then by tile within the row; the opened city has 8 rows of 74
		/// tiles.
		/// </summary>
		private static TileView Tile(int row, int col)
		{
			return Ground.Instance[row, col];
		}

		private static GroundElementMenuButtonView Tool(GroundElementType type)
		{
			return GroundElementMenuView.Instance.GetButtonView(type);
		}

		/// <summary>
		/// Null for an empty tile, else the recipe id of whatever stands there; while a
		/// construction runs, that is the scaffold's "300", and the target sits in queuedRecipe.
		/// </summary>
		private static string Built(int row, int col)
		{
			BuildingView building = Tile(row, col).building;
			return building == null ? null : building.recipe.id;
		}

		[Fact]
		public void OpenCityShowsTheRingInItsColoursWithTheLockedLandForSale()
		{
			Open();
			Ground ground = Ground.Instance;
			Assert.Equal(8, ground.tileRingList.Count);
			Assert.All(ground.tileRingList, row => Assert.Equal(74, row.Count));
			// Columns alternate light and dark (19 and 43 light, 18 dark). Locked land between the
			// for-sale signs at 44 and 65 has its colour lerped halfway to black, so 50 is dark
			// darkened and 65 is light darkened.
			Color32[] colors = ground.GroundMesh.SuperMeshColors;
			Color32 light = new Color32(160, 225, 130, 255), dark = new Color32(135, 200, 105, 255);	// city 0's on the city select screen
			Assert.Equal(light, colors[Tile(4, 19).upperLeftIndex]);
			Assert.Equal(dark, colors[Tile(4, 18).upperLeftIndex]);
			Assert.Equal(Color32.Lerp(dark, Color.black, 0.5f), colors[Tile(4, 50).upperLeftIndex]);
			Assert.Equal(Color32.Lerp(light, Color.black, 0.5f), colors[Tile(4, 65).upperLeftIndex]);
			Assert.Equal(light, colors[Tile(4, 43).upperLeftIndex]);
			Assert.Equal("ForSaleRight(Clone)", Tile(4, 44).buildingRootTransform.GetChild(0).name);
			Assert.Equal("ForSaleLeft(Clone)", Tile(4, 65).buildingRootTransform.GetChild(0).name);

			// Tile 4,55 starts off screen, so the tap is refused; a 1300 drag and 5 s of settling
			// bring it into view, and a tap on locked land opens the store's land popup.
			Assert.StartsWith("tile 4,55 is out of view", Run("tap 4 55"));
			Run("drag 1300");
			Run("wait 5");
			Run("tap 4 55");
			Assert.NotNull(GameObject.Find("StorePopupViewGetMoreLand(Clone)"));
		}

		[Fact]
		public void ToolsBuildAScaffoldThenTheBuildingUpgradeByRecipeAndLockAtZero()
		{
			Open(tools: new List<int> { 5, 10, 10, 10, 10, 1, 5, 5 });
			// ChocolateCube on the empty 4,18 puts the scaffold "300" up at once with "001"
			// queued. 5.2 s finish it, a second tap upgrades 001 to 002 in about 10 s, and the
			// count falls from 10 to 8, one per tap.
			Run("tool ChocolateCube");
			Run("tap 4 18");
			Assert.Equal("300", Built(4, 18));
			Assert.Equal("001", Tile(4, 18).queuedRecipe.id);
			Run("wait 5.2");
			Assert.Equal("001", Built(4, 18));
			Run("tap 4 18");
			Run("wait 10.2");
			Assert.Equal("002", Built(4, 18));
			Assert.Equal(8, Tool(GroundElementType.ChocolateCube).quantity);

			// PinkJuice gives nothing on 002 here: the tile shows invalidParticle, the building
			// stays, and the tool keeps its 10.
			Run("tool PinkJuice");
			Run("tap 4 18");
			Assert.NotNull(Tile(4, 18).transform.Find("invalidParticle"));
			Assert.Equal("002", Built(4, 18));
			Assert.Equal(10, Tool(GroundElementType.PinkJuice).quantity);

			// The one SodaBubbles is spent on 5,18: the count reaches 0, the free-refill banner
			// shows, and the selection is cleared.
			Run("tool SodaBubbles");
			Run("tap 5 18");
			Assert.Equal(0, Tool(GroundElementType.SodaBubbles).quantity);
			Assert.True(Tool(GroundElementType.SodaBubbles).getFreeBanner.gameObject.activeSelf);
			Assert.False(CityViewController.Instance.elementSelector.IsElementSelected());
		}

		// A building's particles are drawn in its row's order, as its sprite.
		[Fact]
		public void SavedGeyserDrawsItsSprayInItsRowsOrder()
		{
			Open(ground: new[] { "5,18,012" });
			GameObject model = Tile(5, 18).building.animatableContainer;
			// Lookups include inactive children, so the check holds whether or not the spray is
			// playing.
			Assert.Equal(30, model.GetComponentInChildren<SpriteRenderer>(true).sortingOrder);
			Assert.Equal(30, model.GetComponentInChildren<ParticleSystemRenderer>(true).sortingOrder);
		}

		[Fact]
		public void LockedToolRefillsByItsMaterialsRewardAfterAVideo()
		{
			// SodaBubbles, the sixth count, starts at 0. Selecting it runs the host's rewarded
			// video; 1.5 s later it holds 3, the banner is gone, and it is left selected.
			Open(tools: new List<int> { 5, 10, 10, 10, 10, 0, 5, 5 });
			Run("tool SodaBubbles");
			Run("wait 1.5");
			Assert.Equal(3, Tool(GroundElementType.SodaBubbles).quantity);
			Assert.False(Tool(GroundElementType.SodaBubbles).getFreeBanner.gameObject.activeSelf);
			Assert.Equal(GroundElementType.SodaBubbles, CityViewController.Instance.elementSelector.GetSelectedElement());
		}

		[Fact]
		public void PickaxeRemovesBuildingsAndJunkAndAVideoGivesMorePickaxes()
		{
			// One pickaxe, spent on the 001 at 3,18 (1 to 0). With none left, taps on the "200" at
			// 4,20 open the PickaxePopupView and leave it standing; the popup's video gives 5, and
			// the next removal leaves 4.
			Open(tools: new List<int> { 1, 10, 10, 10, 10, 5, 5, 5 }, ground: new[] { "3,18,001", "4,20,200" });
			Run("tool Destroy");
			Run("tap 3 18");
			Run("wait 1");
			Assert.Null(Built(3, 18));
			Assert.Equal(0, Tool(GroundElementType.Destroy).quantity);

			Run("tap 4 20");
			Run("tap 4 20");
			Assert.NotNull(Object.FindObjectOfType<PickaxePopupView>());
			Assert.Equal("200", Built(4, 20));
			Run("press PickaxePopupView(Clone) videoButton");
			Run("wait 1");
			Assert.Null(Object.FindObjectOfType<PickaxePopupView>());
			Assert.Equal(5, Tool(GroundElementType.Destroy).quantity);
			Run("tap 4 20");
			Run("wait 1");
			Assert.Null(Built(4, 20));
			Assert.Equal(4, Tool(GroundElementType.Destroy).quantity);
		}

		[Fact]
		public void FourVillasMergeIntoTheHospital()
		{
			// Three villas (002) and a 001 at 4,19. Upgrading 4,19 completes a 2 by 2 block of
			// villas, so the other three tiles point to 4,19 as their main tile and its queue is
			// marked special; the merged "045" stands 60 s later.
			Open(ground: new[] { "3,18,002", "3,19,002", "4,18,002", "4,19,001" });
			Run("tool ChocolateCube");
			Run("tap 4 19");
			Run("wait 10.2");
			Assert.All(new[] { Tile(3, 18), Tile(3, 19), Tile(4, 18) }, t => Assert.Same(Tile(4, 19), t.specialBuildingMainTile));
			Assert.True(Tile(4, 19).isQueuedRecipeSpecial);
			Run("wait 60.2");
			Assert.Equal("045", Built(4, 19));
		}

		[Fact]
		public void TappingAConstructionOpensItsTimeAndAVideoTakesTheRewardsSecondsOff()
		{
			// The second tap lands on the running scaffold and opens its time popup, which stops
			// the clock (timeScale 0); the video finishes 003's upgrade to 004 within the next
			// second.
			Open(ground: new[] { "4,18,003" });
			Run("tool ChocolateCube");
			Run("tap 4 18");
			Run("tap 4 18");
			Assert.NotNull(Object.FindObjectOfType<BuildingTimePopupView>());
			Assert.Equal(0f, Time.timeScale);
			Run("press BuildingTimePopupView(Clone) videoButton");
			Run("wait 1");
			Assert.Null(Object.FindObjectOfType<BuildingTimePopupView>());
			Assert.Equal("004", Built(4, 18));
		}

		[Fact]
		public void HappinessTokensAreCollectedByATapOrOnTheirOwnAndRaiseTheLevel()
		{
			// City 0 starts at happiness 4. Destroying the "200" drops a token; tapping it at its
			// screen point takes the level from 1 to 2 and happiness back to 0. The token from
			// "201", left alone, is collected by itself within 10 s, making happiness 1.
			DataPrefs("CityHappiness0", 4);
			Open(ground: new[] { "4,20,200", "4,21,201" });
			Run("tool Destroy");
			Run("tap 4 20");
			Run("wait 2");
			Vector3 token = Camera.main.WorldToScreenPoint(Object.FindObjectOfType<Happiness>().transform.position);
			Run("tapsky " + (int)token.x + " " + (int)token.y);
			Run("wait 1");
			RewardButtonView reward = CityViewController.Instance.rewardButtonView;
			Assert.Equal(2, reward.currentLevel);
			Assert.Equal("2", reward.cityLevelText.text);
			Assert.Equal(0, reward.currentHappiness);
			Run("tap 4 21");
			Run("wait 10");
			Assert.Empty(Object.FindObjectsOfType<Happiness>());
			Assert.Equal(1, reward.currentHappiness);
		}

		private void DataPrefs(string key, int value)
		{
			// Replaces the whole PlayerPrefs.json in DataPath, so only this one int is left and
			// every earlier saved pref is dropped; the key goes into the JSON unescaped.
			System.IO.File.WriteAllText(System.IO.Path.Combine(DataPath, "PlayerPrefs.json"), "{\"ints\": {\"" + key + "\": " + value + "}, \"floats\": {}, \"strings\": {}}");
		}

		[Fact]
		public void DraggingTurnsTheCityWithInertiaIdleTurnsItSlowlyAndScrollZooms()
		{
			Open();
			CityViewController city = CityViewController.Instance;
			// A 200 drag leaves the ring at 18 to 21 on release. Inertia adds more than 10 within
			// 3 s, the ring then stands still through 10 s, and after 5 more idle seconds it turns
			// slowly by more than 3. Scrolling -3 moves the camera cart from 1 to 0.85.
			Run("drag 200");
			float released = city.currentRotation.z;
			Assert.InRange(released, 18f, 21f);
			Run("wait 3");
			float settled = city.currentRotation.z;
			Assert.True(settled > released + 10f, settled.ToString());
			Run("wait 10");
			Assert.Equal(settled, city.currentRotation.z);
			Run("wait 5");
			Assert.True(city.currentRotation.z > settled + 3f);
			Assert.StartsWith("cart at 1 -> 0.85", Run("scroll -3"));
		}

		[Fact]
		public void LeavingPausingAndReopeningBringBackTheCity()
		{
			// The cube queues 002 on 4,18, then Back leaves for CitySelect with the scaffold still
			// running. Each pass reopens the city and finds the scaffold, the queue, the untouched
			// 001, the cube count of 9 and the single Rainbow. It then pauses and reboots, so the
			// second pass checks the state after a pause and a fresh boot.
			Open(ground: new[] { "4,18,001", "4,19,001" }, air: new[] { "Rainbow,0,6,0,1,86400" });
			Run("tool ChocolateCube");
			Run("tap 4 18");
			Run("press BackButton");
			Run("wait 2");
			Assert.Equal("CitySelect", SceneManager.GetActiveScene().name);
			for (int visit = 0; visit < 2; visit++)
			{
				Run("open 0");
				Assert.Equal("300", Built(4, 18));
				Assert.Equal("002", Tile(4, 18).queuedRecipe.id);
				Assert.Equal("001", Built(4, 19));
				Assert.Equal(9, Tool(GroundElementType.ChocolateCube).quantity);
				Assert.Single(SkyView.Instance.allAirObjects);
				Run("pause");
				Boot();
			}
		}

		[Fact]
		public void OnIPhoneAnEmptyToolStartsTheRestockCountdownAndItsEndRefillsTheTools()
		{
			// On the iPhone platform, spending the last SodaBubbles starts the restock countdown
			// at about 14400 s (4 h); selecting the empty tool then opens the resources store
			// instead.
			Open("IPhonePlayer", new List<int> { 5, 10, 10, 10, 10, 1, 5, 5 });
			Run("tool SodaBubbles");
			Run("tap 5 18");
			Assert.True(Tool(GroundElementType.SodaBubbles).countdownBG.gameObject.activeSelf);
			Assert.InRange(CityViewController.Instance.restoreMaterialsSecondsLeft, 14390, 14400);
			Run("tool SodaBubbles");
			Assert.NotNull(GameObject.Find("StorePopupViewResources(Clone)"));

			// The restock time is kept as a DateTime.ToBinary string; setting it one second in the
			// past makes the next update refill the tool to 5, drop the key and zero the
			// countdown.
			PlayerPrefs.SetString(TabTale.CityBuilders.GlobalObject.kRestoreMaterialsTimeKey, DateTime.Now.AddSeconds(-1).ToBinary().ToString());
			Run("wait 0.1");
			Assert.Equal(5, Tool(GroundElementType.SodaBubbles).quantity);
			Assert.False(PlayerPrefs.HasKey(TabTale.CityBuilders.GlobalObject.kRestoreMaterialsTimeKey));
			Assert.Equal(0, CityViewController.Instance.restoreMaterialsSecondsLeft);
		}

		[Fact]
		public void ClosingTheBuildingTimeWithoutAVideoShowsAnInterstitialOnlyAfterTheDelay()
		{
			int shown = 0;
			// Interstitials are counted from the host log; the handler is removed in finally so
			// other tests' output is not counted.
			Action<LogType, string> count = (type, text) => { if (text.Contains("interstitial ad shown")) shown++; };
			EngineHost.Logged += count;
			try
			{
				Open(ground: new[] { "4,18,003", "4,19,003" });
				Run("tool ChocolateCube");
				Run("tap 4 18");
				Run("tap 4 18");
				Run("press BuildingTimePopupView(Clone) closeButton");
				Run("wait 1");
				// Closing the time popup without a video shows nothing right after opening; after
				// 30 s more, the same close on the 003 at 4,19 shows one.
				Assert.Equal(0, shown);
				Run("wait 30");
				Run("tap 4 19");
				Run("tap 4 19");
				Run("press BuildingTimePopupView(Clone) closeButton");
				Run("wait 1");
				Assert.Equal(1, shown);
			}
			finally
			{
				EngineHost.Logged -= count;
			}
		}

		[Fact]
		public void InterstitialsWaitForTutorialTwoAndSkipNoAdsFullVersionAndIPhone()
		{
			Boot();
			InterstitialManager ads = CityViewCommands.Get<InterstitialManager>();
			TutorialStateModel tutorial = CityViewCommands.Get<TutorialStateModel>();
			// 31 s first pass the wait. Each refusal is then checked alone: tutorial 1, a paying
			// player, the iPhone platform. With the real billing and Android restored, one
			// interstitial is shown, and a second call straight after is refused.
			Run("wait 31");
			tutorial.CurrentTutorial = 1;
			Assert.False(ads.ShowInterstitial());
			tutorial.CurrentTutorial = 2;
			IBillingService unpaid = ads.billingService;
			ads.billingService = new PaidBilling();
			Assert.False(ads.ShowInterstitial());
			ads.billingService = unpaid;
			Application.platform = RuntimePlatform.IPhonePlayer;
			Assert.False(ads.ShowInterstitial());
			Application.platform = RuntimePlatform.Android;
			Assert.True(ads.ShowInterstitial());
			Assert.False(ads.ShowInterstitial());
		}
	}
}

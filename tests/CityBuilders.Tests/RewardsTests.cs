/*
 * Tests the city's reward features end to end. Each test boots a fresh game with Boot and seeds
 * saved state through models fetched with Get. It then opens a city with Open, drives the game
 * with text commands through Run, and checks both the text each command answers and the objects
 * left in the scene. Ground entries read column,row,recipe id: "6,17,001" puts recipe 001 at tile
 * 6,17, the tile read back later as Ground.Instance[6, 17]. Some tests rebind IRewardedAds in the
 * context's injection binder to choose how a rewarded video ends.
 */
using System.Collections.Generic;
using System.Linq;
using CityBuildersHost;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using TabTale;
using TabTale.CityBuilders;
using TabTale.Publishing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CityBuilders.Tests
{
	public class RewardsTests : TestGame
	{
		// A video started and closed before its end.
		private class SkippedVideo : IRewardedAds
		{
			public bool IsAdReady() { return true; }
			/// <summary>
			/// The hint test binds this class and expects the pressed hint video to leave the
			/// recipe dark and the discovered count unchanged.
			/// </summary>
			public bool ShowAd() { return false; }
		}

		private static T Get<T>()
		{
			return CityViewCommands.Get<T>();
		}

		// A player past the tutorial (and its book hints) opens city 0 at that level, saved with these tiles.
		private static void Open(int level, params string[] ground)
		{
			TutorialStateModel tutorial = Get<TutorialStateModel>();
			// Step 3 with IsFinished set, plus both recipe hint flags, so the opened city starts
			// with no tutorial or book hint pending.
			tutorial.CurrentTutorial = 3;
			tutorial.IsFinished = true;
			tutorial.RecipeHintShown = true;
			tutorial.LockedRecipeHintShown = true;
			CityStateModel cities = Get<CityStateModel>();
			cities.AddCity();
			cities.GetCity(0).level = level;
			cities.GetCity(0).ground = ground.ToList();
			// Saved before "open 0", so the opened city loads this level and ground rather than a
			// new one.
			cities.Save_();
			// The seed command is sent before each city opened through Open, so every test using
			// Open opens its city after the same seed.
			Run("seed 8");
			Run("open 0");
		}

		private static RewardButtonView Reward
		{
			// Holds the happiness and surprise building counts that the reward tests check after
			// the cards are sent.
			get { return CityViewController.Instance.rewardButtonView; }
		}

		[Fact]
		public void TimerUpReadiesThePresentWhoseCardsGiveHappinessASkyDecorationAndASurpriseBuildingToPlace()
		{
			Boot();
			RewardTimeStateModel timer = Get<RewardTimeStateModel>();
			// A start 181 seconds back with a 180-second period leaves the timer one second past
			// its end when the city opens, so rewards reports it as up.
			timer.RewardStartTime = RewardTimer.GetCurrentTimestamp() - 181;
			timer.RewardSeconds = 180;
			Open(1, "6,17,001");
			Assert.StartsWith("reward timer: up (of 180s, rewards received 0); present: READY", Run("rewards"));
			Run("press FullBox");
			Run("wait 2.5");
			// Each "card" command sends the card on show and reports the next one, so three
			// commands walk Happiness x2, ZeppelinGreen x1 and the surprise building.
			Assert.Equal("sent card: Happiness x2 (cards left 2); now card: ZeppelinGreen x1 (cards left 1)", Run("card"));
			Vector3 amountScale = GameObject.Find("Amount").transform.localScale;
			Run("card");
			// The amount's scale after the second card is compared with the one after the first,
			// so each card's pop animation must end at the same size.
			Assert.Equal(amountScale, GameObject.Find("Amount").transform.localScale); // each card's amount pops to the same size
			Assert.Equal("sent card: surprise building x1 (cards left 0); the present closed", Run("card"));
			Assert.Equal(2, Reward.currentHappiness);
			Assert.Equal(AirElementType.ZeppelinGreen, SkyView.Instance.allAirObjects.Single().airElementType);
			Assert.Equal(1, Reward.currentRewardQuantity);

			// Pressing RewardButton picks up the surprise building, and tapping 6,18 places it,
			// which shows up as a Statue on that tile.
			Run("press RewardButton");
			Run("tap 6 18");
			Run("press LaterButton");
			Run("wait 8");
			Assert.Equal("Statue", Ground.Instance[6, 18].building.recipe.name);
			Assert.Equal(0, Reward.currentRewardQuantity);
			Assert.Equal(1, timer.RewardsReceived);
			// One received reward takes the period from 180 to 360 seconds.
			Assert.Equal(360, timer.RewardSeconds);
		}

		[Fact]
		public void BookShowsGroupsAndFormulasAndAHintVideoUnlocksOnlyWhenWatched()
		{
			Boot();
			// Set before the city opens.
			PlayerPrefs.SetInt("HasInitialBeenForced", 1);
			// Recipe 002 is the Villa, discovered in city 0, so the book starts at 1/37.
			Get<RecipeStateModel>().MarkRecipeDiscovered("002", 0);
			Open(1, "6,18,002");
			Run("press RecipeButton");
			Run("wait 1.5");
			Assert.Contains("Advanced Buildings: Villa, Shop (?), Cafe (?)", Run("book"));
			Assert.Equal("DISCOVERED: 1/37\nformula: ChocolateCube + ChocolateCube = Villa\n[PIN to the palette]", Run("book Villa"));
			Assert.Equal("DISCOVERED: 1/37\nformula: ? + ? = Shop (dark)\n[HINT: watch a video to unlock]", Run("book Shop"));

			// The binder is reached through the StrangeRoot's context so a test can swap
			// IRewardedAds while the game runs.
			IInjectionBinder binder = ((CrossContext)GameApplication.Instance.ModuleContainer.Get<StrangeRoot>().context).injectionBinder;
			binder.Bind<IRewardedAds>().To<SkippedVideo>();
			Run("press HintVideo");
			Assert.EndsWith("DISCOVERED: 1/37\nformula: ? + ? = Shop (dark)\n[HINT: watch a video to unlock]", Run("book"));
			// With the real ad bound, the same press unlocks Shop, raising the count to 2/37 and
			// adding one rate-us point.
			binder.Bind<IRewardedAds>().To<RewardedAds>();
			Run("press HintVideo");
			Assert.EndsWith("DISCOVERED: 2/37\nformula: ChocolateCube + ChocolateCoin = Shop\n[PIN to the palette]", Run("book"));
			Assert.Contains("recipe book button: 1 new (punching)", Run("rewards"));
			Assert.Equal(1, PlayerPrefs.GetInt("RateUsPoints"));

			Run("wait 4");
			// After the 4-second wait, pinning moves the Shop formula to the palette and closes
			// the book.
			Run("press PinRecipe");
			Run("wait 1");
			Assert.Equal("the recipe book is closed; pinned to the palette: ChocolateCube + ChocolateCoin = Shop", Run("book"));
		}

		// GroundElementMenuView looked every watched video's key up as a recipe id: a tool's name threw, and the tool was not given.
		[Fact]
		public void FreeToolVideoWhileARecipeIsPinnedGivesTheTool()
		{
			Boot();
			Get<RecipeStateModel>().MarkRecipeDiscovered("002", 0);
			Open(1, "6,18,002");
			Run("press RecipeButton");
			Run("wait 1.5");
			// Pinning Villa first means a recipe is pinned when the tool video's reward comes
			// back.
			Run("book Villa");
			Run("press PinRecipe");
			Run("wait 1");
			// The quantity is zeroed so any positive count afterwards can only come from the
			// video.
			GroundElementMenuView.Instance.GetButtonView(GroundElementType.SodaBubbles).quantity = 0;
			Run("tool SodaBubbles");
			Assert.True(GroundElementMenuView.Instance.GetButtonView(GroundElementType.SodaBubbles).quantity > 0);
		}

		[Fact]
		public void DailyTasksCountBuildingRemovingAndCleaningThenTheGiftOpensThePresentAndAVideoStartsNewTasks()
		{
			Boot();
			// Keys are "DailyTasks" plus the name, so recipe 001 (the House) is the one to build
			// and 025 (the Road) the one to remove.
			foreach (KeyValuePair<string, string> task in new Dictionary<string, string> { { "ConstructedRecipe", "001" }, { "DestroyedRecipe", "025" } })
				PlayerPrefs.SetString("DailyTasks" + task.Key, task.Value);
			// A limit of 1 on each task lets one build, one removal and one cleaning complete all
			// three.
			foreach (string limit in new[] { "ConstructedLimit", "DestroyedLimit", "ThoughtBubbleLimit" })
				PlayerPrefs.SetInt("DailyTasks" + limit, 1);
			Get<RewardTimeStateModel>().RewardsReceived = 3;
			Open(3, "6,19,025", "6,17,001");
			Run("tool ChocolateCube");
			Run("tap 6 18");
			Run("tool Destroy");
			Run("tap 6 19");
			// A thought bubble is added on the House at 6,17 so that "bubble cleaned" has
			// something to clean.
			Ground.Instance[6, 17].building.GetComponent<CityCareBuildingAnimationView>().AddThoughtBubble();
			Run("bubble cleaned");
			Run("wait 12");
			Assert.Contains("daily tasks: build House 1/1, remove Road 1/1, clean 1/1", Run("rewards"));

			Run("press DailyTasksButton");
			Run("press GiftFull");
			Run("wait 3");
			Assert.Contains("popup: RewardUnboxPopupView(Clone) card: Happiness x2", Run("rewards"));
			Assert.Equal("sent card: Happiness x2 (cards left 2); now card: SugarDust x3 (cards left 1)", Run("card"));
			Run("card");
			Run("card");
			// The present's cards are sent one by one, and afterwards the SugarDust count stands
			// at 8.
			Assert.Equal(8, GroundElementMenuView.Instance.GetButtonView(GroundElementType.SugarDust).quantity);
			Assert.Contains("daily tasks: done, new tasks in 23:59", Run("rewards"));

			Run("press DailyTasksButton");
			Run("wait 0.5");
			Assert.Contains("New tasks in 23h:59m", Run("rewards"));
			// Once the tasks are done, the video button starts a new task list, shown at 0 done.
			Run("press VideoButton");
			Run("wait 1");
			Assert.Matches("popup: DailyTasksPopupActive\\(Clone\\) Daily tasks \\| Build x\\d \\| \\(0/\\d\\)", Run("rewards"));
		}

		[Fact]
		public void TutorialLocksAllButTheRoadAndItsTilesAndAReopenedCityGoesOnFromTheSavedStep()
		{
			Boot();
			// No saved state, so the city opens on tutorial step 1.
			Run("open 0");
			Run("wait 4");
			Assert.Equal("tutorial: step 1; bubble: \"Hi there, Mayor! Let's start by building a road.\"; hand shown; only highlighted tiles answer; locked: "
				+ "ChocolateCube, Candy, PinkJuice, SodaBubbles, ChocolateCoin, SugarDust, Destroy, BackButton, RecipeButton", Run("tutorial"));
			// Only the road tool and highlighted tiles answer during this step, so the road is
			// laid with SourStrip.
			Run("tool SourStrip");
			Run("tap 5 16");
			Run("tap 5 17");
			Run("tap 5 18");
			Run("wait 3");
			Assert.Matches("buildings \\(4\\): .*5,18 Road; 5,19 Road", Run("city")); // and the junk
			Run("tap 5 17");
			Run("wait 3");
			// The stored value is 1 here, and after the reboot the city shows step 2.
			Assert.Equal(1, Get<TutorialStateModel>().CurrentTutorial);

			// Boot reuses the same DataPath, so the step saved before carries into the new run.
			Boot();
			Run("open 0");
			Run("wait 4");
			Assert.StartsWith("tutorial: step 2; bubble: \"Let's try a new tool!\"", Run("tutorial"));
		}

		// Tutorial step 3 found the villa, which is gone before the bubble is due: the bubble goes to the house built since.
		[Fact]
		public void TutorialStepThreeLooksAgainWhenTheBuildingItFoundIsGone()
		{
			Boot();
			Get<TutorialStateModel>().CurrentTutorial = 2;
			// The city opens at tutorial step 2 with 30 seconds of game time already counted.
			Get<TutorialStateModel>().GameTime = 30;
			Get<CityStateModel>().AddCity();
			Get<CityStateModel>().GetCity(0).ground = new List<string> { "6,18,002" };
			Get<CityStateModel>().Save_();
			Run("open 0");
			Run("wait 20");
			Run("tool Destroy");
			// The villa is removed and a House built at 6,20 before the second wait, so the bubble
			// has to find a building other than the one found first.
			Run("tap 6 18");
			Run("tool ChocolateCube");
			Run("tap 6 20");
			Run("wait 20");
			Assert.StartsWith("tapped: the House at 6,20 asks to be cleaned", Run("bubble"));
		}

		[Fact]
		public void AdsTimerKeepsItsTimeAcrossScenesAndOffersNoAdsAndTheFreeVideoButtonCoolsDown()
		{
			Boot();
			// A saved remainder of 2.5 seconds shows as 00:01 once the city is open, and a
			// 2-second wait brings up the remove-ads popup.
			PlayerPrefs.SetFloat("AdsTimerPrevious", 2.5f);
			Open(1);
			Assert.Contains("ads timer: Ads in 00:01", Run("rewards"));
			Run("wait 2");
			Assert.Contains("popup: StorePopupViewRemoveAds(Clone) Remove ads", Run("rewards"));
			Run("press CloseButton");
			Run("wait 1");
			StorePopupView.ShowResourcesStore();
			Run("wait 0.5");
			int houses = GroundElementMenuView.Instance.GetButtonView(GroundElementType.ChocolateCube).quantity;
			// amount is read from the store's free video button, so the check below holds whatever
			// that amount is.
			int free = Object.FindObjectOfType<RewardedVideoButtonView>().amount;
			Run("press GetFree");
			Run("wait 1");
			Assert.Equal(houses + free, GroundElementMenuView.Instance.GetButtonView(GroundElementType.ChocolateCube).quantity);
			Assert.DoesNotContain("popup:", Run("rewards"));
			StorePopupView.ShowResourcesStore();
			Run("wait 0.5");
			// After one use the button shows its inactive state, and a second press adds no
			// houses.
			Assert.True(Object.FindObjectOfType<RewardedVideoButtonView>().inactiveButton.gameObject.activeSelf);
			Run("press GetFree");
			Assert.Equal(houses + free, GroundElementMenuView.Instance.GetButtonView(GroundElementType.ChocolateCube).quantity);
			Run("press CloseButton");
			Run("wait 10");
			Run("press BackButton");
			Run("wait 3");
			// The remaining ads time is written back by the time the city has been left with
			// BackButton.
			Assert.InRange(PlayerPrefs.GetFloat("AdsTimerPrevious"), 165f, 170f);
		}

		[Fact]
		public void FirstSurpriseBuildingPlacedAsksForARatingThroughTheAgeGateOnIPhone()
		{
			Boot("IPhonePlayer");
			// One surprise building of item type 101 is saved ready to place, without opening a
			// present.
			PlayerPrefs.SetInt("RewardBuildingQuantity", 1);
			PlayerPrefs.SetInt("RewardBuildingItemType", 101);
			Open(1);
			Run("press RewardButton");
			Run("tap 6 18");
			Run("wait 1");
			Assert.Contains("popup: RateUsPopup(Clone) Enjoying your city? Rate us!", Run("rewards"));
			Run("press RateButton");
			AgeGatePopupView gate = Object.FindObjectOfType<AgeGatePopupView>();
			// The Formula text is split on '+' and '=', and its first two parts are parsed; "3+4="
			// gives [3, 4], answered as 7.
			int[] sum = gate.GetComponentsInChildren<Text>().First(t => t.name == "Formula").text.Split('+', '=').Take(2).Select(int.Parse).ToArray();
			// No URL is opened before the age gate is answered.
			Assert.Null(EngineHost.LastOpenedURL);
			Run("answer " + (sum[0] + sum[1]));
			Assert.StartsWith("itms-apps://", EngineHost.LastOpenedURL);
			Assert.Equal(1, PlayerPrefs.GetInt("RateUsAnswer"));
		}
	}
}

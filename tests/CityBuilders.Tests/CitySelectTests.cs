/*
 * Drives the city select screen through the game's own input commands and checks the windows and
 * the scenes they open. Get resolves models from the injection binder of the root strange context;
 * tests use it to set the tutorial step or to save cities before pressing Play. The constructor
 * clears the static TopTownsPopup fields, which would otherwise carry over from an earlier test.
 * One test swaps the billing service for LandPaid, which reports only the land purchase as bought.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using TabTale;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace CityBuilders.Tests
{
	public class CitySelectTests : TestGame
	{
		/// <summary>
		/// Billing fake: only "citybuilders.land" counts as purchased, and every new purchase
		/// fails.
		/// </summary>
		private class LandPaid : IBillingService
		{
			public bool IsPurchased(string iapId) { return iapId == "citybuilders.land"; }
			public bool PurchaseItem(string iapId) { return false; }
			public IList<string> RestorePurchases() { return new List<string>(); }
		}

		public CitySelectTests()
		{
			TopTownsPopup.topTownChart = null;
			TopTownsPopup.topTownClicked = false;
		}

		private static IInjectionBinder Binder
		{
			get { return ((CrossContext)GameApplication.Instance.ModuleContainer.Get<StrangeRoot>().context).injectionBinder; }
		}

		private static T Get<T>()
		{
			return Binder.GetInstance<T>();
		}

		// From the main menu's Play to a city select screen whose windows have appeared.
		private static void ToCitySelect(int tutorial, bool firstLaunch = false)
		{
			Get<TutorialStateModel>().CurrentTutorial = tutorial;
			CitySelectController.isFirstLaunch = firstLaunch;
			Run("press Play");
			Run("wait 8");
		}

		private static ChooseCityButtonView Window(string name)
		{
			return GameObject.Find(name).GetComponentInChildren<ChooseCityButtonView>();
		}

		/// <summary>
		/// Adds empty cities until the index exists, so saving city 1 also creates city 0. It
		/// appends one ground entry and saves the model.
		/// </summary>
		private static CityData SaveCity(int index, int level, string ground)
		{
			CityStateModel cities = Get<CityStateModel>();
			while (cities.CityCount <= index)
				cities.AddCity();
			CityData city = cities.GetCity(index);
			city.level = level;
			city.ground.Add(ground);
			cities.Save_();
			return city;
		}

		[Fact]
		public void CitiesShowTheirLevelTheUnpaidOnesAreLockedAndTheChosenOneOpensInTheCityView()
		{
			Boot();
			SaveCity(0, 3, "2,0,025");
			ToCitySelect(2);
			Assert.Null(Object.FindObjectOfType<TutorialBubble>());
			Assert.Equal("3", Window("City0").cityLevelText.text);
			Assert.Equal("1", Window("City1").cityLevelText.text);
			// One digit per window: cities 0 and 1 are open and cities 2 to 7 are locked.
			Assert.Equal("00111111", string.Concat(Enumerable.Range(0, 8).Select(i => Window("City" + i).IsLocked() ? 1 : 0)));
			Run("press City3");
			Assert.NotNull(GameObject.Find("StorePopupViewGetMoreLand(Clone)"));
			Run("press CloseButton");
			Run("wait 0.5");

			Run("press City1");
			Run("wait 0.6");
			Assert.NotEqual("", Object.FindObjectOfType<LoadingView>().hintText.text);
			Run("wait 1.5");
			Assert.Equal("CityView", SceneManager.GetActiveScene().name);
			Assert.Equal(1, CityViewController.Instance.cityIndex);
		}

		[Fact]
		public void OpeningALockedCityFromTheMainMenuShowsTheGetMoreLandStoreAndNoCity()
		{
			Boot();
			Get<TutorialStateModel>().CurrentTutorial = 2;
			Assert.StartsWith("no city opened\npopup: StorePopupViewGetMoreLand(Clone)", Run("open 3"));
			Assert.Equal("CitySelect", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void BoughtLandUnlocksEveryCity()
		{
			Boot();
			// Unbinding first removes the unnamed billing binding, so the only binding left is the
			// LandPaid value.
			Binder.Unbind<IBillingService>();
			Binder.Bind<IBillingService>().ToValue(new LandPaid());
			ToCitySelect(2);
			Assert.All(Enumerable.Range(0, 8), i => Assert.False(Window("City" + i).IsLocked()));
		}

		[Fact]
		public void TrashResetsTheCityAndRemovesItsScreenshotAndItsWindowShowsEmpty()
		{
			Boot();
			SaveCity(1, 2, "2,0,025");
			string screenshot = CityStateManager.GetScreenshotPath(1);
			Directory.CreateDirectory(Path.GetDirectoryName(screenshot));
			// Writes a 4×4 PNG as city 1's screenshot, so its window shows that image instead of
			// the default one.
			File.WriteAllBytes(screenshot, new Texture2D(4, 4).EncodeToPNG());
			ToCitySelect(2);
			Assert.True(Window("City1").cityScreenshot.gameObject.activeSelf);

			Run("press Trash");
			Assert.False(Window("City0").IsTrashButtonShown());
			Assert.True(Window("City1").IsTrashButtonShown());
			Run("press City1 TrashButton");
			Assert.True(Get<CityStateManager>().IsCityEmpty(1));
			Assert.False(File.Exists(screenshot));
			ChooseCityButtonView window = Window("City1");
			Assert.True(window.defaultScreenshot.gameObject.activeSelf && !window.cityScreenshot.gameObject.activeSelf && !window.IsTrashButtonShown());
			Assert.Equal("1", window.cityLevelText.text);
		}

		[Fact]
		public void TopTownChartIsReshuffledAfterTheRefreshRateKeptInPrefsAndAChosenTownOpens()
		{
			Boot();
			int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			PlayerPrefs.SetString("TopTownRank", "[5,4,3,2,1,0]");
			// Stored 47 hours ago, the chart is kept. Window TopTown2 shows the chart's second
			// entry, 4, which is why the texture is "TopTown4".
			PlayerPrefs.SetInt("TopTownLastUpdate", now - 47 * 3600);
			SaveCity(1, 2, "2,0,025");
			ToCitySelect(2);
			Run("press TopTowns");
			Assert.Equal(new List<int> { 5, 4, 3, 2, 1, 0 }, TopTownsPopup.topTownChart);
			Assert.Equal("TopTown4", Window("TopTown2").cityScreenshot.texture.name);
			Run("back");
			Run("wait 1");

			TopTownsPopup.topTownChart = null;	// as on the next launch, 49 hours later
			// At 49 hours the chart is reshuffled, so the refresh rate lies between 47 and 49
			// hours. The new chart and the current time are both written back to PlayerPrefs.
			PlayerPrefs.SetInt("TopTownLastUpdate", now - 49 * 3600);
			Run("press TopTowns");
			Assert.True(PlayerPrefs.GetInt("TopTownLastUpdate") >= now);
			Assert.Equal(JsonSerializer.Serialize(TopTownsPopup.topTownChart), PlayerPrefs.GetString("TopTownRank"));
			Assert.Equal(Enumerable.Range(0, 6), TopTownsPopup.topTownChart.OrderBy(i => i));

			string cities = PlayerPrefs.GetString("cityState");
			TopTownConfigData town = Get<TopTownConfigModel>().GetTopTownConfig(TopTownsPopup.topTownChart[1].ToString());
			Run("press TopTown2");
			Run("wait 3");
			// A top town opens with city index -1 and uses the rotation from its config.
			Assert.Equal(-1, CityViewController.Instance.cityIndex);
			Assert.Equal(town.rotation, CityViewController.Instance.currentRotation.z);
			string[] first = town.ground[0].Split(',');
			Assert.NotNull(Ground.Instance[int.Parse(first[0]), int.Parse(first[1])].building);

			Run("pause");
			Run("resume");
			Run("press BackButton");
			Run("wait 5");
			Assert.False(TopTownsPopup.topTownClicked);
			// Visiting a top town must leave the saved cities unchanged.
			Assert.Equal(cities, PlayerPrefs.GetString("cityState"));
			Run("press City1");
			Run("wait 3");
			Assert.Equal(1, CityViewController.Instance.cityIndex);
			Assert.Equal("025", Ground.Instance[2, 0].building.recipe.id);
		}

		[Fact]
		public void BeforeTutorialStepTwoTheHandPointsAtTheFirstCityTheOnlyButtonLeftOn()
		{
			Boot();
			// Tutorial step 0 on a first launch: only City0 responds to a press.
			ToCitySelect(0, true);
			Assert.True(Object.FindObjectOfType<TutorialHand>() != null);
			Assert.Equal("Let's start our first town!", Object.FindObjectOfType<TutorialBubble>().text[0].text);
			Assert.Contains("does not respond", Run("press City1"));
			Assert.Contains("does not respond", Run("press TopTowns"));
			Run("press City0");
			Assert.Null(Object.FindObjectOfType<TutorialHand>());
			Run("wait 2");
			Assert.Equal(0, CitySelectController.selectedCityIndex);
		}
	}
}

/*
 * Tests the sky of an open city. It covers placing decorations and counting them down, the cap per
 * type, saving decorations with the city, and locked decorations. It also covers rain, day and
 * night, and parallax while dragging. Open here boots the game itself, sets the first day's length
 * on DayTimer, saves city 0 past the tutorial and opens it.
 */
using System.Collections.Generic;
using System.Linq;
using CityBuildersHost;
using TabTale;
using TabTale.CityBuilders;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CityBuilders.Tests
{
	public class SkyTests : TestGame
	{
		// A player past the tutorial opens city 0, saved with these tiles, its first day lasting that long.
		private void Open(float dayDuration = 180f, params string[] ground)
		{
			Boot();
			// Set before the city opens, so the first day lasts this long.
			CityViewCommands.Get<DayTimer>().dayDuration = dayDuration;
			SaveFirstCityPastTheTutorial(ground);
			Run("open 0");
		}

		private static List<AirObjectView> Decorations
		{
			get { return SkyView.Instance.allAirObjects; }
		}

		private static AirElementMenuButtonView Button(AirElementType type)
		{
			return DecorationSideBarView.Instance.GetButtonView(type);
		}

		[Fact]
		public void PickedDecorationGoesWhereTheSkyIsTappedCountsDownAndIsSavedWithTheCity()
		{
			Open();
			Run("press DecorationButton");
			Run("wait 1");
			Assert.True(DecorationSideBarView.Instance.drawer.activeSelf);
			Assert.Equal(AirElementType.BirdGreen, CityViewCommands.Get<ElementSelector>().GetSelectedAirElement());
			Run("deco BirdRed");
			// Tapping screen point 500,600 places the bird at local (-0.04, 0.65) with 179 seconds
			// to live, and sets its count to 1.
			Assert.Equal("placed BirdRed (-0.04,0.65) 179s", Run("tapsky 500 600"));
			Assert.Equal(1, Button(AirElementType.BirdRed).quantity);
			Run("wait 2");
			// Two seconds later it has 177 seconds left.
			Assert.Equal(177, Decorations.Single().secondsLeft);
			Run("press DecorationButton");
			Run("wait 1");
			Assert.False(DecorationSideBarView.Instance.drawer.activeSelf);

			Run("press BackButton");
			Run("wait 3");
			// Reopening the city restores the bird's type, position and count.
			Run("open 0");
			Assert.Equal(AirElementType.BirdRed, Decorations.Single().airElementType);
			Assert.Equal(-0.04f, Decorations.Single().transform.localPosition.x, 2);
			Assert.Equal(1, Button(AirElementType.BirdRed).quantity);
		}

		[Fact]
		public void AtMostFiveOfATypeStayTheOldestGoingAndEachGoesWhenItsTimeIsUp()
		{
			Open();
			SkyView sky = SkyView.Instance;
			for (int i = 0; i < 6; i++)
				sky.AddAirObject(AirElementType.BirdGreen, sky.transform.TransformPoint(new Vector3(i * 0.2f - 0.6f, 0.5f, 0f)), 1, 3 + i, false);
			Run("wait 1.5");
			// Five remain, from -0.4 to 0.4: the sixth pushed out the first one placed.
			Assert.Equal(new[] { -0.4f, -0.2f, 0f, 0.2f, 0.4f }, Decorations.Select(a => Mathf.Round(a.transform.localPosition.x * 10f) / 10f));
			Run("wait 2");
			Assert.Equal(4, Decorations.Count);
			Run("wait 5");
			Assert.Empty(Decorations);
			// Expired birds leave no AirObjectView in the scene either.
			Assert.Empty(Object.FindObjectsOfType<AirObjectView>());
		}

		[Fact]
		public void LockedDecorationOffersAVideoElseTheDecorationStore()
		{
			Open();
			Run("press DecorationButton");
			Run("wait 1");
			Run("deco CloudHeart");
			List<string> used = new List<string>();
			// Listens to the host's log for analytics lines, so each placed CloudHeart must log
			// one Decorations_Used event.
			System.Action<LogType, string> log = (type, message) => { if (message.Contains("Decorations_Used")) used.Add(message); };
			EngineHost.Logged += log;
			Run("tapsky 500 600");
			Run("tapsky 300 600");
			EngineHost.Logged -= log;
			Assert.Equal(new[] { "Analytics: Decorations_Used {Used=CloudHeart}", "Analytics: Decorations_Used {Used=CloudHeart}" }, used);
			Assert.True(Button(AirElementType.CloudHeart).getFreeBanner.gameObject.activeSelf);
			// Two CloudHeart placed, and the free-video banner now shows on its button.
			Assert.Equal("CloudHeart 2; picked CloudHeart", Run("deco CloudHeart"));

			Run("tapsky 700 600");
			Run("tapsky 900 600");
			// With the platform set to iPhone, picking CloudHeart again opens the decoration store
			// popup.
			Application.platform = RuntimePlatform.IPhonePlayer;
			Run("deco CloudHeart");
			Assert.NotNull(GameObject.Find("StorePopupViewDecorationKit(Clone)"));
		}

		// A recipe hint video (its reward key a recipe id) picks no decoration: the drawer took "001" for BirdGreen.
		[Fact]
		public void RecipeIdRewardFromAVideoPicksNoDecoration()
		{
			Open();
			// Key "001" is a recipe id, so the selected decoration must stay Empty.
			CityViewCommands.Get<RequestRewardedAdsSignal>().Dispatch(new GameElementData(GameElementType.Item, "001", 1));
			Run("wait 0.1");
			Assert.Equal(AirElementType.Empty, CityViewCommands.Get<ElementSelector>().GetSelectedAirElement());
		}

		// A decoration that cannot be made (no prefab for the type) is passed over without an error.
		[Fact]
		public void DecorationWithoutAPrefabIsPassedOver()
		{
			Open();
			List<string> errors = new List<string>();
			System.Action<LogType, string> log = (type, message) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(message); };
			EngineHost.Logged += log;
			// Empty has no prefab to make, so the call must log no error or exception and add no
			// decoration.
			SkyView.Instance.AddAirObject(AirElementType.Empty, SkyView.Instance.transform.position, 1, 10, false);
			Run("wait 0.1");
			EngineHost.Logged -= log;
			Assert.Empty(errors);
			Assert.Empty(Decorations);
		}

		[Fact]
		public void RainComesAtItsTimeDarkensTheSkyAndStopsAfterItsDuration()
		{
			Open();
			CityViewCommands.Get<RainTimer>().SetTimer(1);
			// realwait lets the rain timer, set to 1, run out in real time.
			Run("realwait 2");
			Assert.True(CityViewCommands.Get<RainTimer>().IsRaining());
			Assert.NotNull(GameObject.Find("RainEmitter"));
			Run("wait 2.5");
			CloudSkyView clouds = Object.FindObjectOfType<CloudSkyView>();
			Assert.True(clouds.clouds[0].material.color.r < 0.5f);
			Assert.True(clouds.rainClouds[0].enabled);
			Assert.Equal(new Color32(49, 49, 128, 255), (Color32)Object.FindObjectOfType<SkyBackgroundView>().top.material.GetColor("_TopColor"));

			Run("wait 15");
			Assert.False(CityViewCommands.Get<RainTimer>().IsRaining());
			Assert.Null(GameObject.Find("RainEmitter"));
			Assert.Equal(Color.white, clouds.clouds[0].material.color);
			// Replace makes a reading of 60s pass as 59s, so either rounding of the next-rain time
			// matches.
			Assert.Contains("next rain in 59s", Run("sky").Replace("60s", "59s"));
		}

		[Fact]
		public void NightDarkensTheSkyShowsStarsAndLitWindowsAndDayComesBack()
		{
			// A 2-second day with a skyscraper (recipe 004) at 4,18, so night falls within the
			// first wait.
			Open(2f, "4,18,004");
			DayTimer timer = CityViewCommands.Get<DayTimer>();
			timer.nightDuration = 20f;
			SkyBackgroundView background = Object.FindObjectOfType<SkyBackgroundView>();
			ToggleTexture windows = Object.FindObjectOfType<Skyscraper>().GetComponent<ToggleTexture>();
			Run("wait 4");
			// The day is set back to 180 seconds so the day that follows the night lasts.
			timer.dayDuration = 180f;
			Assert.Equal(DayNightState.Night, timer.dayOrNight);
			Assert.Equal(new Color32(22, 17, 64, 255), (Color32)background.top.material.GetColor("_TopColor"));
			Assert.Equal(0f, background.light.color.r);
			Assert.Equal(1f, background.stars.color.a);
			Assert.Equal("SkyscraperLightOff0", windows.textures[0].name);
			Assert.False(DiscoView.Instance.IsPlaying());
			// Polls every 0.5 seconds, up to 32 times (16 seconds of night), stopping as soon as a
			// shooting star exists.
			for (int i = 0; i < 32 && Object.FindObjectOfType<ShootingStarView>() == null; i++)
				Run("wait 0.5");
			Assert.NotNull(Object.FindObjectOfType<ShootingStarView>());

			Run("wait 20");
			Assert.Equal(DayNightState.Day, timer.dayOrNight);
			Assert.Equal(new Color32(90, 180, 255, 255), (Color32)background.top.material.GetColor("_TopColor"));
			Assert.Equal(0f, background.stars.color.a);
			Assert.Equal("SkyscraperLightOn0", windows.textures[0].name);
		}

		// Each pixel of drag moves a decoration of the first depth 0.011 across the sky; a 50-pixel flick hands on 44.4 (40
		// past the 10-pixel drag threshold and 4.4 of inertia in the frame of the release).
		[Fact]
		public void DraggingTheCityMovesTheDecorationsWithParallax()
		{
			Open();
			SkyView.Instance.AddAirObject(AirElementType.Rainbow, SkyView.Instance.transform.TransformPoint(new Vector3(-1f, 0.6f, 0f)), 1, 100, false);
			Run("drag 50");
			float turned = CityViewController.Instance.currentRotation.z;
			Assert.True(turned > 4f);
			// The rainbow starts at x -1, so 44.4 × 0.011 moves it to -0.5116, checked to three
			// places.
			Assert.Equal(-1f + 44.4f * 0.011f, Decorations.Single().transform.localPosition.x, 3);
		}
	}
}

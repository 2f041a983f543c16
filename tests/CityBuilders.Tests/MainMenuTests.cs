/*
 * Drives the main menu and its popups through the same Boot and Run commands. Services and signals
 * come from the StrangeIoC injection binder of the root context. Some tests boot as "IPhonePlayer"
 * to reach the age gate. Others control the host's network reachability, or read its log, quit
 * flag or last opened URL.
 */
using System;
using System.Linq;
using System.Reflection;
using strange.extensions.context.impl;
using TabTale;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CityBuilders.Tests
{
	public class MainMenuTests : TestGame
	{
		public override void Dispose()
		{
			// Cleared before the base teardown so that reachability forced in one test does not
			// reach the next.
			EngineHost.ForcedReachability = null;
			base.Dispose();
		}

		private static T Get<T>()
		{
			// Resolves T through the root context's injection binder, the same bindings the game
			// uses.
			StrangeRoot root = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			return ((CrossContext)root.context).injectionBinder.GetInstance<T>();
		}

		private static string AgeGateChoice(bool right)
		{
			// The formula is split on spaces as "a op b", and the two numbers are summed: "3 + 4"
			// gives "7". Only texts under objects named Answer… count; right picks the first equal
			// to the sum, else the first that differs.
			string[] formula = GameObject.Find("Formula").GetComponent<Text>().text.Split(' ');
			string sum = (int.Parse(formula[0]) + int.Parse(formula[2])).ToString();
			return Object.FindObjectOfType<AgeGatePopupView>().GetComponentsInChildren<Text>()
				.Where(t => t.transform.parent.name.StartsWith("Answer")).Select(t => t.text).First(t => (t == sum) == right);
		}

		[Fact]
		public void PlayRunsTheIntroTransitionAndShowsTheCitySelectScreen()
		{
			Boot();
			Run("press Play");
			Run("wait 2.5");
			Assert.Equal("CitySelect", SceneManager.GetActiveScene().name);
			// The menu controller has come along into CitySelect with its Birds shown and no
			// Canvas component on its Canvas child.
			Transform menu = Object.FindObjectOfType<MainMenuController>().transform;
			Assert.True(menu.Find("Birds").gameObject.activeSelf);
			Assert.Null(menu.Find("Canvas").GetComponent<Canvas>());
		}

		[Fact]
		public void SoundButtonMutesAndUnmutesEveryLayerAndShowsTheState()
		{
			Boot();
			SoundManager sound = Get<SoundManager>();
			Run("press Sound");
			Assert.True(sound.IsLayerMuted(SoundLayer.Main) && sound.IsLayerMuted(SoundLayer.Music));
			Assert.Null(GameObject.Find("SoundWaves"));
			Run("press Sound");
			Assert.False(sound.IsLayerMuted(SoundLayer.Main) || sound.IsLayerMuted(SoundLayer.Music));
			Assert.NotNull(GameObject.Find("SoundWaves"));
		}

		[Fact]
		public void UnpaidStoreUnlocksNothingAndCloseAndBackCloseIt()
		{
			Boot();
			Run("press Store");
			Assert.True(StorePopupView.IsShown);
			// With the default unpaid billing, buying closes the store, and the item still reads
			// "Buy" when the store reopens.
			Run("buy FullVersion");
			Run("wait 0.5");
			Assert.False(StorePopupView.IsShown);
			Assert.NotNull(GameObject.Find("Store"));
			Run("press Store");
			Run("wait 0.5");
			Assert.Equal("Buy", GameObject.Find("FullVersion").GetComponent<BuyItemButtonView>().price.text);
			Run("press CloseButton");
			Run("wait 0.5");
			Assert.False(StorePopupView.IsShown);
			Run("press Store");
			Run("back");
			Run("wait 0.5");
			Assert.False(StorePopupView.IsShown);
		}

		[Fact]
		public void MoreAppsAndForParentsAreBehindTheAgeGateOnIPhoneOnly()
		{
			Boot("IPhonePlayer");
			Run("press MoreApps");
			// A wrong answer closes the gate without opening any URL.
			Run("answer " + AgeGateChoice(false));
			Assert.Null(Object.FindObjectOfType<AgeGatePopupView>());
			Assert.Null(EngineHost.LastOpenedURL);
			Run("press ForParents");
			// Maps the right answer back to its button's name so it can be pressed by name.
			string right = Object.FindObjectOfType<AgeGatePopupView>().GetComponentsInChildren<Text>().First(t => t.text == AgeGateChoice(true)).transform.parent.name;
			Run("press " + right);
			Assert.Contains("privacy-policy", EngineHost.LastOpenedURL);
			EngineHost.LastOpenedURL = null;
			Run("press " + right); // a second tap while the gate closes
			Assert.Null(EngineHost.LastOpenedURL);

			// On the default platform, More Apps opens its URL with no gate.
			Boot();
			Run("press MoreApps");
			Assert.Null(Object.FindObjectOfType<AgeGatePopupView>());
			Assert.Contains("more-apps", EngineHost.LastOpenedURL);
		}

		[Fact]
		public void FirstLaunchWithANetworkRestoresPurchasesOnce()
		{
			int restores = 0;
			Action<LogType, string> count = (type, message) => restores += message.StartsWith("RestorePurchasesCommand") ? 1 : 0;
			EngineHost.Logged += count;
			try
			{
				// No network on the first boot, so no restore. The second boot, reachable,
				// restores and sets HasRequestedRestore; the third sees the flag and skips it.
				EngineHost.ForcedReachability = NetworkReachability.NotReachable;
				Boot();
				EngineHost.ForcedReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				Boot();
				Boot();
			}
			finally
			{
				EngineHost.Logged -= count;
			}
			Assert.Equal(1, restores);
			Assert.Equal(1, PlayerPrefs.GetInt("HasRequestedRestore"));
		}

		[Fact]
		public void BackOnTheMainMenuWithNoPopupQuits()
		{
			Boot();
			Run("back");
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void LoadingOverlayShowsAnEnabledHintOutlivesTheSceneLoadAndClosesOnLoadingComplete()
		{
			Boot();
			Get<LoadingBeginSignal>().Dispatch();
			Run("wait 1");
			LoadingView view = Object.FindObjectOfType<LoadingView>();
			Assert.Contains(view.hintText.text, Get<LoadingHintConfigModel>().GetAllConfigs().Where(h => h.enabled).Select(h => h.text));
			GameApplication.Instance.SceneManager.SwitchScene("CitySelect");
			Run("wait 0.5");
			Assert.NotNull(Object.FindObjectOfType<LoadingView>());
			Get<LoadingCompleteSignal>().Dispatch();
			Run("wait 2.5");
			Assert.Null(Object.FindObjectOfType<LoadingView>());
		}

		[Fact]
		public void PauseSchedulesTheRemindersAndResumeCancelsThem()
		{
			Boot();
			CityStateManager cities = Get<CityStateManager>();
			cities.AddNewCity();
			cities.cityStateModel.GetCity(0).ground.Add("3,4,001,600");
			cities.SaveCity(0);
			PlayerPrefs.SetString(TabTale.CityBuilders.GlobalObject.kRestoreMaterialsTimeKey, DateTime.Now.AddHours(1).ToBinary().ToString());
			Run("pause");
			UTNotifications.Manager device = UTNotifications.Manager.Instance;
			Assert.True(device.NotificationsEnabled());
			// Ids 0 to 3, 10 to 18 from Range(10, 9), and 20, compared in sorted order.
			int[] expected = new[] { 0, 1, 2, 3 }.Concat(Enumerable.Range(10, 9)).Concat(new[] { 20 }).ToArray();
			Assert.Equal(expected, device.Scheduled.Select(n => n.id).OrderBy(id => id));
			Run("resume");
			Assert.Empty(device.Scheduled);
			Assert.False(device.NotificationsEnabled());
		}

		[Fact]
		public void OnlyARestartResumeAfterTheFirstDestroysTheKeptObjectsAndReturnsToTheMainMenu()
		{
			// Set by reflection so that this boot counts as the first launch.
			typeof(TabTale.CityBuilders.GlobalObject).GetField("isFirstLaunch", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			Boot();
			Run("press Play");
			Run("wait 1.5");
			MainMenuController kept = Object.FindObjectOfType<MainMenuController>();
			// The first restart leaves CitySelect in place; only the second returns to MainMenu.
			Run("restart");
			Assert.Equal("CitySelect", SceneManager.GetActiveScene().name);
			Run("restart");
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			// Unity's overloaded == reports a destroyed object as null where Assert.Null would see
			// a live reference, hence the == check.
			Assert.True(kept == null);
			Assert.NotNull(Object.FindObjectOfType<MainMenuController>());
			Assert.Single(Object.FindObjectsOfType<TabTale.CityBuilders.GlobalObject>());
		}

		[Fact]
		public void BackClosesOnlyTheTopmostPopup()
		{
			Boot("IPhonePlayer");
			Run("press Store");
			Run("wait 0.5");
			// On iPhone, buying Land raises the age gate over the store; each back closes one
			// popup, and the last back does not quit.
			Run("buy Land");
			Assert.NotNull(Object.FindObjectOfType<AgeGatePopupView>());
			Run("back");
			Run("wait 0.5");
			Assert.Null(Object.FindObjectOfType<AgeGatePopupView>());
			Assert.True(StorePopupView.IsShown);
			Run("back");
			Run("wait 0.5");
			Assert.False(StorePopupView.IsShown);
			Assert.False(EngineHost.QuitRequested);
		}
	}
}

// The "MainMenu" scene (the title screen kept under the city select screen, the popup canvas, the GlobalObject) and the commands restart, answer, buy, notifications, network and browser.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TabTale;
using TabTale.CityBuilders;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CityBuildersHost
{
	public static class MainMenuScene
	{
		public static void Build()
		{
			Scenes.MainCamera();

			// The title screen: kept across the load of the city select screen (its intro transition plays over it)
			// and destroyed when a city opens (savedRootObj).
			GameObject root = Scenes.Child(null, "MainMenu", false);
			root.AddComponent<DoNotDestroy>();
			MainMenuController menu = root.AddComponent<MainMenuController>();
			Camera camera3D = Scenes.Add<Camera>(root, "Camera3D", false);
			Camera cameraClouds = Scenes.Add<Camera>(root, "CameraClouds", false);
			GameObject birds = Scenes.Child(root, "Birds", false);
			Camera cameraBird = Scenes.Add<Camera>(birds, "CameraBird", false);
			birds.SetActive(false);
			Camera cameraCanvas = Scenes.Add<Camera>(root, "CameraCanvas", false);
			Canvas canvas = Scenes.Add<Canvas>(root, "Canvas");
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = cameraCanvas;
			canvas.gameObject.AddComponent<CanvasScaler>();
			canvas.gameObject.AddComponent<GraphicRaycaster>();
			GameObject ui = canvas.gameObject;
			RectTransform sound = Widget(ui, "Sound", true, menu.SoundClick);
			Set(menu, "mainCanvas", canvas);
			Set(menu, "cameraCanvas", cameraCanvas);
			Set(menu, "camera3D", camera3D);
			Set(menu, "cameraClouds", cameraClouds);
			Set(menu, "cameraBird", cameraBird);
			Set(menu, "birdRootObj", birds);
			Set(menu, "savedRootObj", root);
			Set(menu, "titleTrans", Widget(ui, "Title", false));
			Set(menu, "playTrans", Widget(ui, "Play", true, menu.PlayClick));
			Set(menu, "storeTrans", Widget(ui, "Store", true, menu.StoreClick));
			RectTransform moreApps = Widget(ui, "MoreApps", true, menu.MoreAppsClick);
			Set(menu, "moreAppsTrans", moreApps);
			Set(menu, "moreAppsButtonView", moreApps.gameObject.AddComponent<MoreAppsButtonView>());
			Set(menu, "swappedTrans", Widget(ui, "Swapped", true));
			Set(menu, "forParentsTrans", Widget(ui, "ForParents", true, menu.ForParentsClick));
			Set(menu, "soundTrans", sound);
			Set(menu, "soundWavesTrans", Widget(sound.gameObject, "SoundWaves", false));

			Scenes.Add<Canvas>(null, "PopupCanvas").gameObject.AddComponent<GraphicRaycaster>();
			GameObject events = Scenes.Child(null, "EventSystem", false);
			events.AddComponent<EventSystem>();
			events.AddComponent<StandaloneInputModule>();

			// One GlobalObject for the whole run: a restart keeps it and comes back here.
			if (Object.FindObjectOfType<TabTale.CityBuilders.GlobalObject>() == null)
			{
				GameObject global = Scenes.Child(null, "GlobalObject", false);
				global.AddComponent<DoNotDestroy>();
				global.AddComponent<TabTale.CityBuilders.GlobalObject>();
			}
		}

		public static void RegisterPrefabs()
		{
			SharedPrefabs.Register();
			Commands.Add("restart", Restart);
			Commands.Add("answer", Answer);
			Commands.Add("buy", Buy);
			Commands.Add("notifications", args => Notifications());
			Commands.Add("network", Network);
			Commands.Add("browser", args => Browser());
		}

		// An image (and button, wired to onClick) on a canvas.
		private static RectTransform Widget(GameObject parent, string name, bool button, UnityEngine.Events.UnityAction onClick = null)
		{
			GameObject go = Scenes.Child(parent, name);
			go.AddComponent<Image>();
			if (button)
				go.AddComponent<Button>().onClick.AddListener(onClick);
			return go.GetComponent<RectTransform>();
		}

		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		// The publishing SDK reports that the app came back and must restart (the first report of a run is the launch's own).
		private static string Restart(string[] args)
		{
			PsdkEventSystem.Instance.RaiseResumeEvent(AppLifeCycleResumeState.ALCRS_RESTART_APP);
			GameHost.Run(0.5f);
			return null;
		}

		// A tap on the age gate's choice that shows that number.
		private static string Answer(string[] args)
		{
			AgeGatePopupView gate = Object.FindObjectsOfType<AgeGatePopupView>().FirstOrDefault(g => g.isActiveAndEnabled);
			if (gate == null)
				return "no age gate shown";
			Button choice = gate.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name.StartsWith("Answer") && b.GetComponentInChildren<Text>().text == args[0]);
			if (choice == null)
				return "no answer " + args[0] + " shown";
			string said = CitySelectScene.Tap(choice);
			GameHost.Run(0.4f);
			return said;
		}

		// A tap on the store popup's button for that item (Land, Resources, NoAds, FullVersion, DecorationKit).
		private static string Buy(string[] args)
		{
			StoreButtonView item = Object.FindObjectsOfType<StoreButtonView>()
				.FirstOrDefault(b => b.isActiveAndEnabled && b.GetComponent<BuyItemButtonView>().itemId == args[0]);
			if (item == null)
				return "no store button " + args[0] + " shown";
			string said = CitySelectScene.Tap(item.GetComponent<Button>());
			GameHost.Run(0.4f);
			return said;
		}

		// The reminders the device holds.
		private static string Notifications()
		{
			UTNotifications.Manager manager = UTNotifications.Manager.Instance;
			List<string> lines = new List<string> { "notifications " + (manager.NotificationsEnabled() ? "on" : "off") + ", " + manager.Scheduled.Count + " scheduled" };
			foreach (UTNotifications.ScheduledNotification n in manager.Scheduled.OrderBy(n => n.id))
				lines.Add("  " + n.id + " " + n.triggerDateTime.ToString("ddd yyyy-MM-dd HH:mm") + " \"" + n.text + "\"");
			return string.Join("\n", lines);
		}

		// The device's network: on, off, or auto (what the machine has).
		private static string Network(string[] args)
		{
			EngineHost.ForcedReachability = args.Length == 0 || args[0] == "auto" ? (NetworkReachability?)null : args[0] == "on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			return "network " + (new NetworkCheck().HasInternetConnection() ? "on" : "off");
		}

		// The page the browser was sent to since the last look.
		private static string Browser()
		{
			string url = EngineHost.LastOpenedURL;
			EngineHost.LastOpenedURL = null;
			return url == null ? "(no page opened)" : "browser opened " + url;
		}
	}
}

/*
 * Checks parts that run beside the city: the launch counter in the saved game state, the
 * notification service driven by "notify" commands, the upload of each config table to the local
 * ConfigServer, and small components that "add" attaches to named objects and "set" tunes. Each
 * test boots the game first. It reads results from Run's returned text, from components found by
 * path, or from PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using CityBuildersHost;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using TabTale;
using TabTale.CityBuilders;
using Xunit;

namespace CityBuilders.Tests
{
	public class ComponentsTests : TestGame
	{
		[Fact]
		public void StartCommandCountsEveryLaunchInTheGameState()
		{
			Boot();
			Boot();
			// Two boots in one test count 2, so the counter survives a reboot through PlayerPrefs.
			Assert.Contains("\"launchCount\":2", PlayerPrefs.GetString("gameState"));
		}

		[Fact]
		public void NotificationServicePassesArrivalsAndClicksOnAsSignals()
		{
			Boot();
			Run("notify init");
			Run("notify enable on");
			Run("notify post 5 Hello Your city misses you");
			Run("notify repeat 8 30 3600 Daily Come back");
			// Firing at 60 s reports the repeating notification 8 with its title; tapping 5
			// reports its id, title and text.
			Assert.Contains("NotificationsReceivedSignal: 8 \"Daily\"", Run("notify fire 60"));
			Assert.Contains("NotificationClickedSignal: 5 \"Hello\" \"Your city misses you\"", Run("notify tap 5"));
		}

		[Fact]
		public void UploadPutsEveryRowOfEachConfigTableOnTheServer()
		{
			Boot();
			Run("upload");
			Holds(CityViewCommands.Get<TextConfigModel>());
			Holds(CityViewCommands.Get<GeneralParameterConfigModel>());
			Holds(CityViewCommands.Get<ItemConfigModel>());
			Holds(CityViewCommands.Get<RankConfigModel>());
			Holds(CityViewCommands.Get<AchievementsConfigModel>());
			Holds(CityViewCommands.Get<LeaderboardConfigModel>());
			Holds(CityViewCommands.Get<CategoryConfigModel>());
			Holds(CityViewCommands.Get<MaterialConfigModel>());
			Holds(CityViewCommands.Get<LoadingHintConfigModel>());
			Holds(CityViewCommands.Get<TopTownConfigModel>());
			Holds(CityViewCommands.Get<RecipeConfigModel>());
		}

		// The server's table of that config type holds each of the model's rows, by its id, and nothing else.
		private static void Holds<T>(ConfigModel<T> model) where T : class, IConfigData, new()
		{
			// Each row's id is read from the public field "id" by reflection and deduplicated.
			// Both sides are sorted, so a missing or extra key fails, and a model with no rows
			// fails on NotEmpty.
			IDictionary<string, string> table = ConfigServer.Instance.GetTable(typeof(T).Name);
			List<string> ids = model.GetAllConfigs().Select(c => (string)typeof(T).GetField("id").GetValue(c)).Distinct().OrderBy(id => id).ToList();
			Assert.NotEmpty(ids);
			Assert.Equal(ids, table.Keys.OrderBy(id => id));
		}

		[Fact]
		public void SmallComponentsPlacedOnObjectsDoWhatTheirCodeSays()
		{
			Boot();
			Run("add Text Headline text=Go fontSize=20");
			// "Go" at size 20 with buffer 5: the first letter stays bare, and each later letter
			// gets a size-5 space before it and is wrapped at size 20.
			Assert.Contains("\"G<size=5> </size><size=20>o</size>\"", Run("add AddKerning Headline bufferSize=5"));
			Run("add CountdownLabel Timer prefix=T- seconds=2");
			Run("wait 1.1");
			Assert.Contains("\"T-1\"", Run("show Timer"));
			int completions = 0;
			// Subscribed after the first second, so the one completion counted is the one at zero.
			Components.FindObject("Timer").GetComponent<CountdownLabel>().OnCountdownComplete += () => completions++;
			Run("wait 3");
			Assert.Equal(1, completions); // once at zero, not every second after
			Assert.Contains("Hat(Clone)", Run("add CreateChildOnActive Holder childPrefab=Host/Hat"));
			Assert.DoesNotContain("Hat(Clone)", Run("active Holder off"));
			Assert.Contains("scaled (13.333, 10.000, 1.000)", Run("add FitToCamera Backdrop orthoCamera=Main_Camera"));
			Run("add CanvasScaler UICanvas referenceResolution=1024,768");
			Run("set UICanvas RectTransform sizeDelta=1366,768");
			// The logo's width scale matches 1366 / 1024 = 1.334 and its height scale 768 / 768 =
			// 1.
			Assert.Contains("scaled (1.334, 1.000, 1.000)", Run("add GameObjectScaler Logo canvasScaler=UICanvas"));
			Assert.Contains("Banner [inactive]", Run("add ObjectDisabler Banner"));
			Assert.Contains("\"IAPUtil exists: False\"", Run("add GameDebugPanel DebugPanel"));
			Assert.Contains("AudioSource select volume 0.5", Run("add AudioManager Audio PlaySound=select soundVolume=0.5"));
			Assert.Contains("PlaySound(select) gave Audio", Run("set Audio AudioManager PlaySound=select"));
			Run("add Animator Avatar");
			Run("add Transform Avatar/Head");
			Run("add AvatarController Avatar DebugCharacter=true hatPrefab=Host/Hat");
			Assert.Contains("HatMesh at (0.0, 0.0, 0.0) | SkinnedMeshRenderer bones Avatar/Head", Run("gui Add a Hat"));
			Assert.Contains("Walk True", Run("gui Walk"));
			Run("add DrawMeshNormals Normals active=true");
			Run("set Normals MeshFilter sharedMesh=quad");
			// Each of the quad's four vertices draws a line half a unit along its normal, from z 0
			// to -0.5. Moving the object to 1,2,3 moves every line, so (-0.5,-0.5,0) becomes
			// (0.5,1.5,3.0).
			Assert.Contains("4 x line (-0.5, -0.5, 0.0) (-0.5, -0.5, -0.5) RGBA(0.000, 0.000, 1.000, 1.000)", Run("gizmos Normals"));
			Run("set Normals Transform localPosition=1,2,3");
			Assert.Contains("4 x line (0.5, 1.5, 3.0) (0.5, 1.5, 2.5)", Run("gizmos Normals"));
		}

		[Fact]
		public void KeptObjectOutlivesTheSceneSwitchAndTheLoadingScreenFadesOutAfterIt()
		{
			Boot();
			Run("add DoNotDestroy Keeper");
			Run("add Canvas Loading/Canvas");
			Run("add Text Loading/Canvas/Title text=Loading");
			Run("add MeshRenderer Loading/Background");
			Run("add LoadingController Loading backgroundRenderer=Loading/Background mainCanvas=Loading/Canvas loadingText=Loading/Canvas/Title dotList=Loading/Canvas/Title");
			Run("add DoNotDestroy Loading");
			Run("add MeshRenderer Wave");
			Run("add ToggleWaterWave Wave");
			ToggleWaterWave wave = Components.FindObject("Wave").GetComponent<ToggleWaterWave>();
			// At 0.8 s after Play the loading title is mid-fade, and by 1.8 s the loading object
			// is gone though it was kept; Keeper outlives the switch, and the wave has left
			// ToggleWaterWave.waveList.
			Run("press Play");
			Run("wait 0.8");
			Assert.InRange(Components.FindObject("Loading/Canvas/Title").GetComponent<Text>().color.a, 0.1f, 0.9f);
			Run("wait 1");
			Assert.Equal("no such object", Run("show Loading"));
			Assert.NotNull(GameObject.Find("Keeper"));
			Assert.DoesNotContain(wave, ToggleWaterWave.waveList);
		}
	}
}

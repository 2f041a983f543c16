using TabTale;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CityBuilders.Tests
{
	public class StartTests : TestGame
	{
		public class ProbeView : GameView
		{
			[Inject]
			public SoundManager soundManager { get; set; }

			public bool injectedAtRegister;

			protected override void OnRegister()
			{
				injectedAtRegister = soundManager != null;
			}
		}

		[Fact]
		public void StartObjectBringsUpTheContextAndTheMainMenuAndOutlivesSceneSwitches()
		{
			Boot();
			Assert.NotNull(GameApplication.Instance);
			StrangeRoot root = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			Assert.NotNull(root.context);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

			GameApplication.Instance.SceneManager.SwitchScene("CitySelect");
			Run("wait 0.2");
			Assert.Equal("CitySelect", SceneManager.GetActiveScene().name);
			Assert.Equal("CitySelect", GameApplication.Instance.SceneManager.CurrentScene);
			Assert.NotNull(GameApplication.Instance.ModuleContainer.Get<StrangeRoot>().context);
		}

		[Fact]
		public void GameViewPlacedInASceneIsInjectedBeforeOnRegister()
		{
			Boot();
			ProbeView view = new GameObject("Probe").AddComponent<ProbeView>();
			Assert.True(view.injectedAtRegister);
		}
	}
}

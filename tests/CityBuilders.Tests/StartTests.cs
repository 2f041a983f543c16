/*
 * Boots the game and checks that it brings up the context and the MainMenu scene, and that the
 * context is still there after switching to CitySelect.
 */
using TabTale;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CityBuilders.Tests
{
	public class StartTests : TestGame
	{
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
	}
}

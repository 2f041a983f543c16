using UnityEngine;

namespace CityBuildersHost
{
	// The "MainMenu" scene.
	public static class MainMenuScene
	{
		public static void Build()
		{
			Scenes.MainCamera();
		}

		public static void RegisterPrefabs()
		{
		}
	}
}

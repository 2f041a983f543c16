using UnityEngine;

namespace CityBuildersHost
{
	// The "CityView" scene.
	public static class CityViewScene
	{
		public static void Build()
		{
			Scenes.MainCamera();
			CityViewSky.Build();
			CityViewResidents.Build();
			CityViewRewards.Build();
		}

		public static void RegisterPrefabs()
		{
			CityViewSky.RegisterPrefabs();
			CityViewResidents.RegisterPrefabs();
			CityViewRewards.RegisterPrefabs();
		}
	}
}

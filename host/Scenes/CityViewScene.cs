using UnityEngine;

namespace CityBuildersHost
{
	// The "CityView" scene.
	public static class CityViewScene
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

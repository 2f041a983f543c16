using UnityEngine;

namespace CityBuildersHost
{
	// The "CitySelect" scene.
	public static class CitySelectScene
	{
		public static void Build()
		{
			Scenes.MainCamera();
		}
	}
}

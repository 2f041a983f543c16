using UnityEngine;

namespace CityBuildersHost
{
	// The "CityView" scene's part for the sky, decorations, rain and day and night (built after the city itself).
	public static class CityViewSky
	{
		public static void Build()
		{
		}

		public static void RegisterPrefabs()
		{
		}
	}
}

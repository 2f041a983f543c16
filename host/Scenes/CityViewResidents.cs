using UnityEngine;

namespace CityBuildersHost
{
	// The "CityView" scene's part for residents, traffic and wishes (built after the city itself).
	public static class CityViewResidents
	{
		public static void Build()
		{
		}

		public static void RegisterPrefabs()
		{
		}
	}
}

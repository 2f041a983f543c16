using UnityEngine;

namespace CityBuildersHost
{
	// The "CityView" scene's part for rewards, recipe book, daily tasks, tutorial, ads timer and rate us (built after the city itself).
	public static class CityViewRewards
	{
		public static void Build()
		{
		}

		public static void RegisterPrefabs()
		{
		}
	}
}

/*
 * Tests what a city keeps when the player leaves it and opens it again. Each test first saves city
 * 0 for a player past the tutorial, with ground entries written as "row,column,recipe id", and
 * opens it. It then acts on the city and calls Reopen, which goes back, waits and opens city 0
 * again. Built reads the recipe id standing on a tile, so the test can check what came back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CityBuildersHost;
using TabTale.CityBuilders;
using Xunit;

namespace CityBuilders.Tests
{
	public class CityReloadTests : TestGame
	{
		// A player past the tutorial opens city 0, saved with these tiles (none: a new city).
		private void Open(params string[] ground)
		{
			Boot();
			SaveFirstCityPastTheTutorial(ground);
			Run("open 0");
		}

		private static void Reopen()
		{
			Run("back");
			Run("wait 3");
			Run("open 0");
		}

		/// <summary>
		/// Gives null for an empty tile, so a missing building fails an Assert.Equal instead of
		/// throwing.
		/// </summary>
		private static string Built(int row, int col)
		{
			BuildingView building = Ground.Instance[row, col].building;
			return building == null ? null : building.recipe.id;
		}

		[Fact]
		public void LeftInTheRainTheCityReopensDry()
		{
			Open("4,18,001");
			RainTimer rain = CityViewCommands.Get<RainTimer>();
			rain.SetTimer(0);
			Run("wait 1");
			Assert.True(rain.IsRaining());
			Reopen();
			Assert.False(rain.IsRaining());
		}

		[Fact]
		public void AReopenedHospitalStandsWhereItWasMadeAndBringsItsAmbulance()
		{
			// Four "002" tiles fill the square at rows 3 to 4 and columns 14 to 15. Eight "025"
			// entries fill row 2 from column 10 to 17. The building "045" is expected at 3,15 both
			// before and after the reopen.
			Open(new[] { "3,14", "4,14", "4,15", "3,15" }.Select(t => t + ",002").Concat(Enumerable.Range(10, 8).Select(c => "2," + c + ",025")).ToArray());
			Assert.Equal("045", Built(3, 15));
			Reopen();
			Assert.Equal("045", Built(3, 15));
			Assert.Contains(VehicleView.allVehicles, v => v.name.StartsWith("VehicleAmbulance"));
		}

		[Fact]
		public void ACityLeftEmptyKeepsNoScreenshot()
		{
			Open("4,18,001");
			Run("tool Destroy");
			Run("tap 4 18");
			Run("wait 1");
			Run("back");
			Run("wait 3");
			Assert.False(File.Exists(CityStateManager.GetScreenshotPath(0)));
		}

		[Fact]
		public void ABuildingFinishingAsTheCityIsLeftIsKept()
		{
			Open("4,18,001");
			Run("tool ChocolateCoin");
			Run("tap 5 20");
			Run("wait 3.0");
			Reopen();
			Assert.Equal("014", Built(5, 20));
		}

		[Fact]
		public void ANewCityGetsJunkThatItKeeps()
		{
			Open();
			string junk = string.Join(" ", BuildingView.allBuildings.Where(b => b.recipe.group == Recipe.RecipeGroup.Junk1)
				.Select(b => b.parentTile.rowIndex + "," + b.parentTile.colIndex + "," + b.recipe.id).OrderBy(j => j));
			// A new city has exactly two junk pieces, recipes 200 and 201. Sorting the text puts
			// them in either order, depending on their rows and columns, so the pattern accepts
			// both orders.
			Assert.Matches("^\\d,\\d+,200 \\d,\\d+,201$|^\\d,\\d+,201 \\d,\\d+,200$", junk);
			Reopen();
			// The saved ground of city 0 must hold the junk entries and nothing else.
			Assert.Equal(junk, string.Join(" ", CityViewCommands.Get<CityStateModel>().GetCity(0).ground.OrderBy(j => j)));
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CityBuildersHost;
using TabTale.CityBuilders;
using UnityEngine;
using Xunit;

namespace CityBuilders.Tests
{
	public class ResidentsTests : TestGame
	{
		// A road along row 2 with a bridge (2,16), a bus stop (2,18) and the railroad crossing (2,20); a hospital (villas,
		// 3-4,14-15) and a police station (shops, 3-4,21-22) beside it; a river on row 0, a railway on row 7, houses on row 5.
		private static readonly string[] Town = new[] { "2,15,025", "2,21,025", "2,17,025" }
			.Concat(new[] { "3,14", "4,14", "4,15", "3,15" }.Select(t => t + ",002"))
			.Concat(new[] { "3,22", "4,22", "4,21", "3,21" }.Select(t => t + ",005"))
			.Concat(new[] { 12, 13, 14, 16, 18, 19, 20, 22, 23, 24 }.Select(c => "2," + c + "," + (c == 16 ? "021" : c == 18 ? "032" : c == 20 ? "030" : "025")))
			.Concat(Enumerable.Range(14, 9).Select(c => "0," + c + ",017"))
			.Concat(Enumerable.Range(14, 9).Select(c => "7," + c + ",028"))
			.Concat(Enumerable.Range(16, 5).Select(c => "5," + c + ",001")).ToArray();

		// City 0 saved with that ground (its recipes discovered), opened by a player at that tutorial step, the same
		// random choices every time.
		private void Open(int seed, int tutorial = 4)
		{
			Boot();
			TutorialStateModel tutorialState = CityViewCommands.Get<TutorialStateModel>();
			tutorialState.CurrentTutorial = tutorial;
			tutorialState.IsFinished = tutorial >= 4;
			CityStateModel cities = CityViewCommands.Get<CityStateModel>();
			cities.AddCity();
			cities.GetCity(0).ground = new List<string>(Town);
			cities.Save_();
			foreach (string id in new[] { "001", "002", "005", "017", "021", "025", "028", "030", "032" })
				CityViewCommands.Get<RecipeStateModel>().MarkRecipeDiscovered(id, 0);
			Run("seed " + seed);
			Run("open 0");
		}

		[Fact]
		public void ResidentsComeWithTheHousesWalkBesideTheRoadsGoInAndOutAndWave()
		{
			Open(1);
			Assert.Equal(7, ResidentView.allResidents.Count); // five houses, the hospital and the police station
			Run("wait 60");
			string life = Run("life");
			Assert.Contains(" 0 of them between two road, rail or river tiles", life);
			Assert.Matches("went into the House at 5,\\d+", life);
			Assert.Matches("came out of the House at 5,\\d+", life);
			Assert.Contains(" waved ", life);
			Assert.All(ResidentView.allResidents, r => Assert.Equal(Ground.Instance.transform, r.transform.parent));
		}

		[Fact]
		public void TrafficDrivesSailsAndRidesStopsAtTheBarrierBobsOverTheBridgeAndLeavesWhenStuck()
		{
			Open(1);
			string[] vehicles = VehicleView.allVehicles.Select(v => v.name.Replace("(Clone)", "")).OrderBy(n => n).ToArray();
			Assert.Equal(new[] { "VehicleAmbulance", "VehicleBoat", "VehicleBoat", "VehicleBus", "VehiclePoliceCar", "VehicleTrain", "VehicleTrain" }, vehicles);

			// a fourth car comes with the sixteenth road tile, on a tile with no road beside it
			Run("tool SourStrip");
			Run("tap 6 13");
			Run("tap 6 15");
			Run("tap 6 17");
			Run("wait 3");
			Assert.Contains("at 6,17 removed: nowhere to go", Run("life"));
			Assert.Equal(7, VehicleView.allVehicles.Count);

			Run("wait 30");
			string life = Run("life");
			Assert.Matches("(Ambulance|Bus|PoliceCar) #\\d+ waits at the closed barrier at 2,20 \\(wheels stopped\\); [^;]*drives on", life);
			Assert.Contains("crossing at 2,20: barrier open, gate closed", life);
			Assert.Contains("crossing at 2,20: barrier closed, gate open", life);
			Assert.Matches("bobs up over the bridge at 2,16", life);
			Assert.All(VehicleView.allVehicles.Where(v => v.name.StartsWith("VehicleTrain")), v => Assert.Equal("028", v.GetTargetTile().building.recipe.id));
		}

		[Fact]
		public void WishesOnceTheTutorialAllowsAreAnsweredByATapOrTimeOut()
		{
			Open(1, tutorial: 2);
			Run("wait 12");
			Assert.Equal("no wish bubbles", Run("bubble"));
			CityViewCommands.Get<TutorialStateModel>().CurrentTutorial = 4;
			CityViewCommands.Get<TutorialStateModel>().IsFinished = true;
			Run("wait 6");

			// wishes come every few seconds: the first resident's wish shown is answered (else a building's)
			int happiness = CityViewController.Instance.rewardButtonView.currentHappiness;
			List<string> taps = new List<string>();
			for (int i = 0; i < 10; i++)
			{
				Run("wait 4");
				string tap = Run("bubble wishes for");
				taps.Add(tap.StartsWith("tapped") ? tap : Run("bubble asks to be"));
			}
			string all = string.Join("\n", taps) + "\n" + Run("life");
			Assert.Matches("wishes for a (River|Road|House); building a \\w+ at ", all);
			Assert.Matches("wishes for a (\\w+); the recipe palette opens for the \\1", all);
			Assert.Matches("wishes for a (\\w+)( \\(locked\\))?; the unlock palette opens for the \\1", all);
			Assert.Matches("tapped: the \\w+ at [0-9,]+ asks to be cleaned", all);
			Assert.Matches("the \\w+ at [0-9,]+: wish fulfilled", all);
			Run("wait 7");
			Assert.True(CityViewController.Instance.rewardButtonView.currentHappiness > happiness);

			// rain: every resident asks for an umbrella; one is given, the others' wishes end with the rain
			CityViewCommands.Get<RainTimer>().SetTimer(0);
			Run("wait 1");
			Assert.Contains("wishes for an umbrella", Run("bubble umbrella"));
			Run("wait 1.5");
			Assert.Contains("under an umbrella", Run("life"));
			CityViewCommands.Get<RainTimer>().Cancel();
			Run("wait 1");
			string life = Run("life");
			Assert.DoesNotContain("under an umbrella", life);
			Assert.Contains("wish timed out", life);

			// a wish left for 20 seconds (the bubble's clock is the real one: its start is moved back)
			Run("wait 10");
			ThoughtBubbleView bubble = CityLifeWatch.Bubbles().First();
			FieldInfo start = typeof(ThoughtBubbleView).GetField("startTimestamp", BindingFlags.Instance | BindingFlags.NonPublic);
			start.SetValue(bubble, (int)start.GetValue(bubble) - 21);
			Run("wait 1.1");
			Assert.True(bubble == null);
			Assert.Contains("wish timed out", Run("life"));
		}

		// A building's wish is refused only with two others within six columns of it on the ring.
		[Fact]
		public void ABuildingWishIsRefusedOnlyNearTwoOthers()
		{
			Boot();
			SaveFirstCityPastTheTutorial("5,10,001", "5,11,001", "5,20,001", "5,16,001");
			Run("open 0");
			foreach (int col in new[] { 10, 11, 20, 16 })
				Ground.Instance[5, col].building.GetComponent<CityCareBuildingAnimationView>().AddThoughtBubble();
			string life = Run("life");
			Assert.Contains("the House at 5,20 asks to be cleaned", life);
			Assert.DoesNotContain("the House at 5,16", life);
		}

		[Fact]
		public void OffScreenResidentsVehiclesAndBuildingsPauseAndGoOnWhenSeenAgain()
		{
			Open(1);
			Run("wait 2");
			Run("drag 800");
			Run("wait 3");
			ResidentView resident = ResidentView.allResidents.First(r => !r.GetComponent<Renderer>().isVisible);
			Vector3 at = resident.transform.position;
			Run("wait 3");
			Assert.False(resident.GetComponent<AvatarNavAgent>().enabled);
			Assert.Equal(at, resident.transform.position);
			VehicleView vehicle = VehicleView.allVehicles.First(v => !v.GetComponent<Renderer>().isVisible);
			Assert.False(vehicle.GetComponentInChildren<Animator>().enabled);
			Assert.True(vehicle.GetComponent<VehicleNavAgent>().enabled); // vehicles keep to their way
			BuildingView building = BuildingView.allBuildings.First(b => b.recipe.id == "030");
			Assert.False(building.GetComponent<Renderer>().isVisible);
			Assert.False(building.GetComponentInChildren<RailroadCrossing>().enabled);
			Assert.True(building.enabled); // the building's own view keeps on

			Run("drag -800");
			Run("wait 4");
			Assert.True(resident.GetComponent<Renderer>().isVisible);
			Assert.True(building.GetComponentInChildren<RailroadCrossing>().enabled);
			Run("wait 3");
			Assert.NotEqual(at, resident.transform.position);
		}
	}
}

using CityBuildersHost;
using TabTale;
using TabTale.CameraControl;
using TabTale.CityBuilders;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CityBuilders.Tests
{
	public class CameraTests : TestGame
	{
		// The city view (the first city) at that tutorial step, and the camera cart on its rail.
		private CameraCart OpenCity(int tutorial = 4, string platform = null)
		{
			Boot(platform);
			TutorialStateModel state = CityViewCommands.Get<TutorialStateModel>();
			state.CurrentTutorial = tutorial;
			state.IsFinished = tutorial >= 4;
			Run("open 0");
			return Object.FindObjectOfType<CameraCart>();
		}

		[Fact]
		public void PinchZoomsTheCartAlongTheRailAndEasesBackToTheSuperZoomPointAndAPanSlidesIt()
		{
			CameraCart cart = OpenCity();
			Assert.IsType<MultitouchInputModule>(EventSystem.current.currentInputModule);
			Assert.StartsWith("no button", Run("gui Start Tour"));
			Run("pinch -300");
			Assert.InRange(cart.PositionInCurve, 0.6f, 0.8f);
			Vector3 far = cart.transform.position;
			Run("pinch 300");
			Assert.Equal(1f, cart.PositionInCurve);
			Run("wait 2.5");
			Assert.Equal(0.9f, cart.PositionInCurve, 2);
			Assert.True(far.y > cart.transform.position.y);

			float seen = cart.PointOfInterest.z;
			Run("pan 150");
			Assert.True(cart.slideDistance < -1f);
			Assert.Equal(5f, new Vector2(cart.PointOfInterest.x, cart.PointOfInterest.y).magnitude, 2);
			Assert.True(cart.PointOfInterest.z < seen - 1f);
		}

		[Fact]
		public void TwoFingersDoNotPinchWithMultitouchOff()
		{
			CameraCart cart = OpenCity();
			Run("add DisableMultiTouch EventSystem");
			Run("pinch -300");
			Assert.Equal(1f, cart.PositionInCurve);
		}

		// Tutorial step 2: a house on the highlighted tile, upgraded to a villa, and the view zooms all the way out;
		// step 3's bubble over the villa can then be seen and tapped from there, which ends the tutorial.
		[Fact]
		public void TheEndOfTutorialStepTwoZoomsTheCartOutFromWhereStepThreesBubbleIsTapped()
		{
			CameraCart cart = OpenCity(1);
			Run("wait 3");
			Run("tool ChocolateCube");
			Run("tap 6 18");
			Run("wait 8");
			Run("tap 6 18");
			Run("wait 10");
			Assert.Equal(1f, cart.PositionInCurve);
			Run("wait 2");
			Assert.Equal(0f, cart.PositionInCurve);
			Run("wait 72");
			Assert.StartsWith("tapped: the Villa at 6,18 asks to be cleaned", Run("bubble"));
			Run("wait 6");
			Assert.Equal("tutorial: finished", Run("tutorial"));
		}

		// The editor's debug panel: the tour looks at a random tile and holds the cart until it stops.
		[Fact]
		public void InTheEditorTheTourCameraLooksAtARandomTileAndHoldsTheCartUntilTheTourStops()
		{
			CameraCart cart = OpenCity(platform: "OSXEditor");
			Assert.IsType<EditorInputModule>(EventSystem.current.currentInputModule);
			Random.InitState(3);
			TileView tile = Ground.Instance[Random.Range(0, Ground.Instance.Sizing.NumRows), Random.Range(0, Ground.Instance.Sizing.NumColumns)];
			Random.InitState(3);
			Run("gui Start Tour");
			TourCamera tour = Object.FindObjectOfType<TourCamera>();
			Assert.True(tour.Enabled);
			Assert.Equal(0f, Vector3.Angle(tour.transform.forward, tile.transform.position - tour.transform.position), 1);
			Run("scroll -3");
			Assert.Equal(1f, cart.PositionInCurve);
			Run("gui Stop Tour");
			Assert.True(tour == null);
			Run("scroll -3");
			Assert.True(cart.PositionInCurve < 1f);
		}
	}
}

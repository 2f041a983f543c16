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
		// The city view (the demo city, the tutorial done) with its event system on the multitouch module, and the camera
		// rig on its rail.
		private CameraCart OpenCityWithRail()
		{
			Boot();
			TutorialStateModel tutorial = CityViewCommands.Get<TutorialStateModel>();
			tutorial.CurrentTutorial = 4;
			tutorial.IsFinished = true;
			TileView.dragDisabled = false; // a static that a tutorial in an earlier test may have left set
			Run("open -1");
			Run("add EditorInputModule EventSystem");
			Run("add MultitouchInputModule EventSystem");
			Run("set EventSystem StandaloneInputModule enabled=false");
			Run("rail");
			return Object.FindObjectOfType<CameraCart>();
		}

		[Fact]
		public void PinchZoomsTheCartAlongTheRailAndEasesBackToTheSuperZoomPointAndAPanSlidesIt()
		{
			CameraCart cart = OpenCityWithRail();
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
		public void OnlyTheMultitouchModuleTurnsTwoFingersIntoAPinchAndNotWithMultitouchOff()
		{
			CameraCart cart = OpenCityWithRail();
			Assert.IsType<MultitouchInputModule>(EventSystem.current.currentInputModule);
			Run("add DisableMultiTouch EventSystem");
			Run("pinch -300");
			Assert.Equal(1f, cart.PositionInCurve);
		}

		[Fact]
		public void TourCameraLooksAtATileUntilTheTourStops()
		{
			OpenCityWithRail();
			Run("click CityCameraController.ToggleTour");
			TourCamera tour = Object.FindObjectOfType<TourCamera>();
			Assert.Contains("tour camera looks at tile", Run("rail"));
			Assert.Contains("(0 degrees off)", Run("rail"));
			Run("click CityCameraController.ToggleTour");
			Assert.True(tour == null);
			Assert.Equal(CityCameraController.InteractionState.Interaction, Object.FindObjectOfType<CityCameraController>().State);
		}
	}
}

/*
 * Turns screen input into camera movement for the city view by driving a CameraCart along its
 * curve. Scroll moves the cart's curve position, with a finer step past superZoomPoint; vertical
 * pan slides it by the ground distance under the drag; GetRotationAngle turns a horizontal drag
 * into an angle about the ground axis. While a landmark tour or the flex-back after a pinch runs,
 * the state is Animating and scroll, pan and pinch-end input are ignored, and each coroutine
 * restores the prior state when done. Pinch signals are hooked on register and released on
 * unregister.
 */
using UnityEngine;
using System.Collections.Generic;
using TabTale.CameraControl;

namespace TabTale.CityBuilders
{
	[RequireComponent(typeof(CityViewController))]
    public class CityCameraController : GameView
    {
		public enum InteractionState { 
			Interaction,
			Animating
		}
		
		
		private InteractionState _state;
		
		/// <summary>
		/// Change in curve position per unit of scroll delta; superZoomStep applies at or beyond
		/// superZoomPoint.
		/// </summary>
		public float zoomStep = 0.03f;
		public float superZoomStep = 0.01f;
		public float startingCartPosition = 1;
		
		public CameraCart cameraCart;
		public Transform cameraRoot;
		
		[ReadOnly]
		public float debugDisplayZoom;

		public bool verticalPanActive = true;
		public bool rotationActive = true;
		public bool zoomingActive = true;
		
		/// <summary>
		/// Normalized curve position where super zoom starts; a value outside 0..1 turns super zoom
		/// off everywhere.
		/// </summary>
		public float superZoomPoint = 0.9f;
		public GizmoDrawer debugDrawer = new GizmoDrawer();
		
		/// <summary>
		/// Maps flex-back progress 0..1 to a share of the super zoom range left between the cart
		/// and the curve end; superZoomFlexTime is the seconds that progress from 0 to 1 takes.
		/// </summary>
		public AnimationCurve superZoomFlexCurve = new AnimationCurve();
		public float superZoomFlexTime = 2.0f;
		
		/// <summary>
		/// Set while a tour coroutine runs; _stopTour asks it to end and is cleared when it does.
		/// </summary>
		private bool _tourInProgress = false;
		private bool _stopTour = false;
		public GameObject tourCameraPrefab;
        
        [Inject]
        public PinchStartSignal pinchStartSignal { get; set; }

        [Inject]
        public PinchEndSignal pinchEndSignal { get; set; }

		public InteractionState State {
			get { return _state; }
		}
        
        private void RegisterListeners()
        {
            pinchStartSignal.AddListener(OnPinchStart);
            pinchEndSignal.AddListener(OnPinchEnd);
        }
        private void UnregisterListeners()
        {
            pinchStartSignal.RemoveListener(OnPinchStart);
            pinchEndSignal.RemoveListener(OnPinchEnd);
        }

        protected override void OnUnRegister()
        {
            UnregisterListeners();
            base.OnUnRegister();
        }
        /// <summary>
        /// If no cart is assigned, looks for one under the sibling CityViewController's sky root,
        /// then places it at startingCartPosition.
        /// </summary>
        protected override void OnRegister()
        {
            base.OnRegister();
            RegisterListeners();

            if (cameraCart == null)
            {
                var controller = GetComponent<CityViewController>();
                if (controller != null && controller.skyRootTrans != null)
                {
                    // find the camera cart
			        cameraCart = controller.skyRootTrans.GetComponentInChildren<CameraCart>();
                }
            }
		
            if (cameraCart != null)
            {
                // start at the start
                cameraCart.PositionInCurve = startingCartPosition;
            }
        }
		
		/// <summary>
		/// Example: superZoomPoint 0.9 gives superZoomStep at position 0.95 and zoomStep at 0.5.
		/// </summary>
		private float GetZoomStep ()
		{
			if (cameraCart == null)
			{
				return zoomStep;
			}
			if (superZoomPoint < 0 || superZoomPoint > 1)
			{
				return zoomStep;
			}
			if (cameraCart.PositionInCurve >= superZoomPoint && cameraCart.PositionInCurve <= 1)
			{
				return superZoomStep;
			}
			return zoomStep;
		}
		
        /// <summary>
        /// Example: delta.y 2, zoomStep 0.03 and position 0.5 move the cart to 0.56; results are
        /// clamped to 0..1.
        /// </summary>
        public void OnScreenScroll(Vector2 delta)
        {
			if (_state != InteractionState.Interaction)
			{
				return;
			}
            if (!zoomingActive)
			{
				return;
			}
			if (cameraCart == null)
			{
				return;
			}
			float actualZoomStep = delta.y * GetZoomStep();
            var zoom = Mathf.Clamp(cameraCart.PositionInCurve + actualZoomStep, 0, 1);
			debugDisplayZoom = zoom;
            if (cameraCart != null)
                cameraCart.PositionInCurve = zoom;
        }

        /// <summary>
        /// Converts the drag to a viewport offset, e.g. 100 pixels on a 1000-pixel-high screen
        /// targets viewport (0.5, 0.6), and slides the cart by minus the z gap between that target
        /// and the current point of interest.
        /// </summary>
        public void OnScreenPan(Vector2 delta)
        {
			if (_state != InteractionState.Interaction)
			{
				return;
			}			
			
            if (!verticalPanActive)
			{
				return;
			}
			
			if (delta.y == 0)
			{
				return;
			}
			if (cameraCart == null)
			{
				return;
			}
			
			CoreLogger.LogInfo(LoggerModules.InputSystem, string.Format("panning by {0}", delta.y));
			float deltaNormalized = delta.y / Screen.height;
			var pointOfInterest = cameraCart.PointOfInterest;
			var target = cameraCart.GetTarget(new Vector2(0.5f,0.5f + deltaNormalized));
			float deltaZ = target.z - pointOfInterest.z;
			cameraCart.Slide(-deltaZ);
        }
		
		/// <summary>
		/// Takes the unsigned angle between the ground-axis rays to the point of interest and to
		/// the point under the shifted viewport center, and gives it the sign of dx. A NaN result
		/// is logged but still returned.
		/// </summary>
		public float GetRotationAngle(float dx)
		{
			if (cameraCart == null)
			{
				return 0;
			}
			float dxn = dx/Screen.width;
			var pointOfInterest = cameraCart.PointOfInterest;
			var target = cameraCart.GetTarget(new Vector2(0.5f + dxn, 0.5f));
			Ray poiRay = pointOfInterest.RayFrom(Ground.Instance.Axis);
			Ray targetRay = target.RayFrom(Ground.Instance.Axis);
			float rotationRad = poiRay.direction.AngleWith(targetRay.direction);

			float angle = rotationRad * Mathf.Rad2Deg * Mathf.Sign(dx);

			if (float.IsNaN(angle))
			{
				CoreLogger.LogError(LoggerModules.InputSystem
					,string.Format("GetRotationAngle calculated NaN: dx={0}; angle={1}; newTarget={2}; oldRay={3}; newRay={4}"
					              ,dx, rotationRad, target, poiRay, targetRay));
			}

			return angle;
		}

        #region os_user_interface
        /// <summary>
        /// Editor-only debug buttons: tour toggle, doubling or halving superZoomStep and
        /// superZoomPoint, and a forced pinch end; button pairs share a row because only the left
        /// one increments offset. Doubling superZoomPoint past 1 disables super zoom.
        /// </summary>
        void OnGUI()
        {
            if (Application.isEditor)
            {
                float x = Screen.width/8;
                float y = Screen.height/7;
                
                int offset = 0;
                if (GUI.Button(new Rect(0,y * ++offset,x,y), _tourInProgress ? "Stop Tour" : "Start Tour"))
                {
                    ToggleTour();
                }
                if (GUI.Button(new Rect(0,y * ++offset,x,y), "szs * (" + superZoomStep + ")"))
                {
                    superZoomStep *= 2;
                }
                if (GUI.Button(new Rect(x,y * offset,x,y), "szs / " + superZoomStep + ")"))
                {
                    superZoomStep /= 2;
                }
                if (GUI.Button(new Rect(0,y * ++offset,x,y), "szp * " + superZoomPoint))
                {
                    superZoomPoint = superZoomPoint * 2;
                }
                if (GUI.Button(new Rect(x,y * offset,x,y), "szp /(" + superZoomPoint))
                {
                    superZoomPoint = superZoomPoint / 2;
                }                
                if (GUI.Button(new Rect(0,y * ++offset,x,y), "End Pinch"))
                {
                    OnPinchEnd();
                }
            }
        }
        #endregion
		
		private TileView SelectTile()
		{
			int tryRow = Random.Range(0, Ground.Instance.Sizing.NumRows);
			int tryColumn = Random.Range(0, Ground.Instance.Sizing.NumColumns);
			return Ground.Instance[tryRow, tryColumn];
		}
		
		private void StopTour()
		{
			_stopTour = true;
		}
		
		private void ToggleTour()
		{
			if (_tourInProgress)
			{
				StopTour();
			}
			else 
			{
				var tile = SelectTile();
				StartTour(tile);
			}
		}		
		
        void OnDrawGizmos()
        {
            if (cameraCart == null)
            {
                return;
            }
                
            if (cameraCart.rail == null)
            {
                return;
            }
            if (superZoomPoint > 1)
            {
                return;
            }            
            if (superZoomPoint < 0)
            {
                return;
            }    
                
            // A new interpolator each gizmo pass; the marker is the superZoomPoint position mapped
            // through the cart's parent into world space.
            var pathInterpolator = cameraCart.rail.CreateInterpolator();
            Vector3 localPosition;
            pathInterpolator.GetNormalized(superZoomPoint, out localPosition);
            var worldPosition = cameraCart.transform.parent.TransformPoint(localPosition);
            debugDrawer.Draw(worldPosition);
        }
		
		/// <summary>
		/// Returns at once, state untouched, without a prefab or a TourCamera on the instance.
		/// Otherwise shows the tour camera aimed at the tile and waits a frame at a time until
		/// StopTour is called or length seconds pass, float.MaxValue meaning until stopped; then it
		/// destroys the camera and restores the previous state.
		/// </summary>
		private System.Collections.IEnumerator TourLandmark(TileView tile, float length = float.MaxValue)
		{
			if (tourCameraPrefab == null)
			{
				yield break;
			}
			
			var oldState = _state;
			
	        var tourCameraObject = GameObject.Instantiate(tourCameraPrefab);
	        	
	        var tourCamera = tourCameraObject.GetComponent<TourCamera>();
	        if (tourCamera == null)
	        {
	            yield break;
	        }
	        tourCamera.LookAt(tile);
	        tourCamera.Enabled = true;

			float startTime = Time.time;
			_state = InteractionState.Animating;
			_tourInProgress = true;
			
			while(!_stopTour)
			{
				if (Time.time - startTime >= length)
				{
					break;
				}
                yield return null;					
			}
			_stopTour = false;
			_tourInProgress = false;
			GameObject.DestroyObject(tourCameraObject);
			_state = oldState;
		}
		
		private void StartTour(TileView tile)
		{
			StartCoroutine(TourLandmark(tile,float.MaxValue));
		}
		
		
		private void OnPinchStart()
		{
		}
		
		/// <summary>
		/// Strictly past superZoomPoint, unlike GetZoomStep, which also counts the point itself.
		/// </summary>
		private bool CartInSuperZoom()
		{
			if (cameraCart == null)
			{
				return false;
			}
			if (superZoomPoint < 0 || superZoomPoint > 1)
			{
				return false;
			}
			
			return cameraCart.PositionInCurve > superZoomPoint;
		}
		
		/// <summary>
		/// Eases the cart back toward superZoomPoint. Progress x starts at the cart's share of the
		/// way from the curve end: superZoomPoint 0.9 and position 0.96 give x0 = 0.04 / 0.1 = 0.4.
		/// Each frame the curve value y sets the limit p = 1 - y * 0.1, and x grows by elapsed time
		/// over superZoomFlexTime, so with 2 seconds the run takes about 1.2 seconds.
		/// </summary>
		private System.Collections.IEnumerator FlexBackToSuperZoomPoint()
		{
			var oldState = _state;
			
			_state = InteractionState.Animating;
			
			float t0 = Time.time;
			
			
			float totalDistance = 1 - superZoomPoint;
			float xVelocity = 1 / superZoomFlexTime;
			float d0 = 1 - cameraCart.PositionInCurve;
			float x0 = d0 /totalDistance;
			
			float x = x0;
			float t = t0;
			
			while(x <= 1)
			{
                // evaluate where our x is on the curve
                float y = superZoomFlexCurve.Evaluate(x);

                // convert our value on the curve, into a distance
                // towards the end of zoom
                float d = y * totalDistance;

                // convert the distance into the actual PositionInCurve
                float p = 1 - d;

                // if we are within this range,
                // then move the camera to match
                if (cameraCart.PositionInCurve > p)
                    cameraCart.PositionInCurve = p;
				
				yield return null;
				
				// Advances by real elapsed time, so the run length does not depend on frame rate.
				float dt = Time.time - t;
				x += dt * xVelocity;
				t = Time.time;
			}
			_state = oldState;
		}
		
		private void OnPinchEnd()
		{
			if (_state != InteractionState.Interaction)
			{
				return;
			}
			
			// when the user stops pinching, we restore the camera to the 
			// super zoom area if it happens to be else where
			if (CartInSuperZoom())
			{
				StartCoroutine(FlexBackToSuperZoomPoint());
			}
		}
    }
}

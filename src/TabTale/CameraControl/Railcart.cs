/*
 * Moves its own transform along a Rail: Start asks the rail for an interpolator and caches its
 * length, and MoveToNormalizedTime places the object at a normalized point on it, clamped to the
 * window from fromNormalizedT to toNormalizedT.
 */
using UnityEngine;

namespace TabTale.CameraControl
{
    public class Railcart : MonoBehaviour {

        public Rail rail;

        public OrientationMode railOrientationMode = OrientationMode.Node;

		public float fromNormalizedT = 0.0f;
		public float toNormalizedT = 1.0f;
		
		[ReadOnly]
		public float lastNormalizedTime = 0.0f;
		[ReadOnly]
		public float railLength = 0.0f;
        
        [ReadOnly]
        public Vector3 lastCalculatedPosition;
        [ReadOnly]
        public Vector3 lastCalculatedOrientation;
        
        public GizmoDrawer gizmoDrawer = new GizmoDrawer(GizmoDrawer.Shape.Cube,0.01f);
        
        protected IPathInterpolator _interpolator;
        
		protected virtual void Start () {
            if (rail != null)
            {
                _interpolator = rail.CreateInterpolator(railOrientationMode);
                railLength = _interpolator.Length;
            }
		}

        void OnDrawGizmos()
        {
            gizmoDrawer.Draw(transform.position);
        }
        /// <summary>
        /// Records t before clamping; with no interpolator (no rail, or before Start) it returns
        /// zero and identity and leaves the transform alone. Example: a window of 0.2 to 0.8 and t
        /// = 0.9 places the cart at 0.8.
        /// </summary>
        public Tuple<Vector3,Quaternion> MoveToNormalizedTime(float t)
        {
            lastNormalizedTime = t;

			if (_interpolator == null)
			{
				return new Tuple<Vector3, Quaternion>(Vector3.zero, Quaternion.identity);
			}

			float clampedT = Mathf.Clamp(t, fromNormalizedT, toNormalizedT);

   
            Vector3 localPos;
            Quaternion localRot;
            _interpolator.GetNormalized(clampedT, out localPos, out localRot);

            // Sets the local, not world, pose, so the result follows the object's parent.
            transform.localPosition = localPos;
            transform.localRotation = localRot;
            
            lastCalculatedPosition = localPos;
            lastCalculatedOrientation = localRot.eulerAngles;
                    
            return new Tuple<Vector3, Quaternion>(localPos, localRot);
        }
	}
}

/*
 * Scene component that gathers its child Waypoint components and builds a path interpolator
 * through their transforms, linear or cubic Hermite according to interpolation. The waypoint list
 * is refreshed in Awake and again before each gizmo pass; the gizmo pass draws the sampled curve
 * in the rail's frame, then marks each waypoint, and records the length and end points in
 * read-only fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.CameraControl
{
    [AddComponentMenu("Camera/Rail")]
    public class Rail : MonoBehaviour
    {
        public int gizmoCurveSegments = 100;

        public PathInterpolation interpolation = PathInterpolation.CubicHermite;
        public OrientationMode orientationMode;

        /// <summary>
        /// Display only; -1 until set by UpdateRail or the gizmo pass.
        /// </summary>
        [ReadOnly]
        public int numWaypoints = -1;
        [ReadOnly]
        public float length = -1;

        public GizmoDrawer waypointDrawer = new GizmoDrawer(GizmoDrawer.Shape.Sphere,0.01f);
        [ReadOnly]
        public Vector3 t0;
        [ReadOnly]
        public Vector3 t1;

        private IEnumerable<Waypoint> _waypoints;

        private IPathInterpolator _debugDrawInterpolator = null;
		
		public bool autoClose = false;

        private void Awake()
        {
            UpdateRail();
        }

        private void UpdateRail()
        {
            _waypoints = GetComponentsInChildren<Waypoint>();
            numWaypoints = _waypoints.Count();
        }

        public IPathInterpolator CreateInterpolator()
        {
            return CreateInterpolator(orientationMode);
        }
        /// <summary>
        /// Builds a new interpolator on each call from the current waypoints; any interpolation
        /// value other than the two listed falls back to Hermite in Node mode, ignoring the
        /// argument.
        /// </summary>
        public IPathInterpolator CreateInterpolator(OrientationMode orientationMode)
        {
            switch(interpolation)
            {
                case PathInterpolation.Linear:
                    return LinearInterpolator.Create(_waypoints.Select(wp => wp.transform).ToArray());

                case PathInterpolation.CubicHermite:
                    return HermiteInterpolator.Create(_waypoints.Select(wp => wp.transform).ToArray(), orientationMode);

                default:
                    return HermiteInterpolator.Create(_waypoints.Select(wp => wp.transform).ToArray(),OrientationMode.Node);
            }
        }
        
        /// <summary>
        /// Draws gizmoCurveSegments lines from the first point to normalized t = 1, each sample
        /// moved by the rail's rotation and position and shaded from black toward red; with 100
        /// segments t steps by 0.01.
        /// </summary>
        private void DrawPathGizmos()
        {
            _debugDrawInterpolator = CreateInterpolator();

            length = _debugDrawInterpolator.Length;

            Vector3 prevPosition = _debugDrawInterpolator[0];
            Vector3 position;
            Quaternion orientation = new Quaternion();

            float normalize = 1.0f / gizmoCurveSegments;
            float t = normalize;

            Color oldColor = Gizmos.color;

            for(int it = 0; it < gizmoCurveSegments; it++)
            {
                _debugDrawInterpolator.GetNormalized(t, out position, out orientation);
                Gizmos.color = new Color(it * normalize, 0, 0, 1);
                Gizmos.DrawLine(prevPosition, transform.rotation * position + transform.position);
                prevPosition = transform.rotation * position + transform.position;            
                t += normalize;
            }
            Gizmos.color = oldColor;

            // t0 and t1 keep the path's start and end in interpolator coordinates, before the rail
            // transform is applied.
            _debugDrawInterpolator.GetNormalized(0, out t0, out orientation);
            _debugDrawInterpolator.GetNormalized(1, out t1, out orientation);            
        }
        /// <summary>
        /// Reuses the interpolator DrawPathGizmos just built, so it must run after it.
        /// </summary>
        private void DrawPointGizmos()
        {
            for (int i = 0; i < _debugDrawInterpolator.NumPoints; i++)
            {
                waypointDrawer.Draw(_debugDrawInterpolator[i]);
            }
        }
        void OnDrawGizmos()
        {
            UpdateRail();
            if (numWaypoints > 0)
            {
                DrawPathGizmos();
                DrawPointGizmos();
            }
        }
    }
}
